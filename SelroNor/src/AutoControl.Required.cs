using System;

namespace SelroNor
{
    public partial class AutoControl
    {
        public partial class Handler
        {
            /// <summary>A text row checked by formValidator (error text or null); with isRequired an empty text is an error too.</summary>
            public Row String(string caption, ref string value, Func<string, string> formValidator, bool isRequired = false)
            {
                return String(caption, ref value, validationFunction: text =>
                    isRequired && string.IsNullOrEmpty(text) ? caption + " is required" : formValidator?.Invoke(text));
            }
        }
    }
}
