namespace NaviModel.ROV_Protocols.Controllers.Controller_Parameters
{
    /// <summary>
    /// Represents an update on Controller Parameters
    /// </summary>
    class ParameterUpdate
    {

        /// <summary>
        /// Name of the parameter to update
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Name of the controller associated with the parameter
        /// </summary>
        public string ControllerName { get; }
        /// <summary>
        /// Value of the parameter to update
        /// </summary>
        public double Value { get; }

        /// <summary>
        /// No checks are made here, so a null name or controller name, or a NaN value, is stored
        /// exactly as given.
        /// </summary>
        public ParameterUpdate(string controllerName,string updateName, double updateValue)
        {
            // The controller name decides which parameter set the update is applied to.
            ControllerName = controllerName;
            Name = updateName;
            Value = updateValue;
        }


    }
}
