using System;
using System.Collections.Generic;

namespace IxbeLia.Dto.Communication
{
    /// <summary>
    /// Structure of queue to send request
    /// </summary>
    public class RequestMessageDto
    {
        /// <summary>
        /// Type of function that will be called
        /// </summary>
        public string FunctionType { get; set; }

        /// <summary>
        /// Parameters to the final function, the name of the parameter need to be in the Key and the value of the parameter in the value part
        /// </summary>
        public Dictionary<string, string> Parameters { get; set; }
    }
}
