namespace NaviModel.Event
{
    public partial class EventType
    {
        /// <summary>The mode (a create-at mode description) the program goes to after an event of this type is made.</summary>
        public void SetModeAfterCreation(string mode) { CreateAtModeAfterCreation = mode; }

        public void SetStandardModeAfterCreation(ButtonTagData.EventingStandardMode mode) { EventingStandardMode = mode; }

        public void SetSnapToAfterCreation(ButtonTagData.SnapToEnum snapTo) { SnapToAfterCreation = snapTo; }

        /// <summary>The shape the mouse draws for events of this type.</summary>
        public void SetShapeMouseMode(MouseMode mode) { ShapeMouseMode = mode; }
    }
}
