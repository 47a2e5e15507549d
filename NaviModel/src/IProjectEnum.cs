/*
 * Project property offering a list of choices, read and set by index.
 */
using System.Collections.Generic;

namespace NaviModel
{
    public interface IProjectEnum : IProjectProperty
    {
        List<string> getChoices();
        int getSelectedItem();
        void setSelectedItem(int index);
    }
}
