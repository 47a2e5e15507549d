/*
 * Supplies the list of cleaning methods to choose from.
 */
using System.Collections.Generic;
using Alvetro.Common.ESerializer;
using Alvetro.Utils;
using static Alvetro.Utils.Extensions;
using SelroNor;
using static SelroNor.AutoControl;

namespace NaviModel.EC3D
{
    public interface IEC3DRepository
    {
        List<CleaningMethod> CleaningMethodChoices();
    }
}
