/*
 * A model derived from Base that can be built by copying Id, RevisionNumber and Name from another
 * Base instance, and that adds two public fields.
 */
using Alvetro.Common.Model;

namespace NaviModel.MissionPlan
{
    public class MissionControlItemModel : Base
    {
        public MissionControlItemModel(Base baseModel)
        {
            Id = baseModel.Id;
            RevisionNumber = baseModel.RevisionNumber;
            Name = baseModel.Name;
        }

        public MissionControlItemModel() { }

        public string MCI_id;
        public ActionState _currentActionState;
    }
}
