using System;
using System.Collections.Generic;

namespace IxbeLia.Dto.Communication
{
    /// <summary>
    /// Queue that will be sent back to the app as a response
    /// </summary>
    public class ResponseMessageDto<T>
    {
        /// <summary>
        /// Type of function that needs to be called or that was called
        /// </summary>
        public string FunctionType { get; set; }
        /// <summary>
        /// Result given from the function called
        /// </summary>
        public T Result { get; set; }
    }
}
