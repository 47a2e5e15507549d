/*
 * Defines an exception that carries an XDocument in a public field for handlers to read. It also
 * defines a subclass that only forwards that document to the base constructor.
 */
using System;
using System.Xml.Linq;

namespace NaviModel
{
    internal class NewMasterProjectFileFoundException2 : NewMasterProjectFileFoundException
    {
        public NewMasterProjectFileFoundException2(XDocument newMasterProjectFile) : base(newMasterProjectFile)
        {

        }

    }

    internal class NewMasterProjectFileFoundException : Exception
    {
        public XDocument newMasterProjectFile;
        /// <summary>
        /// No base constructor is named, so the Exception part gets its default message.
        /// </summary>
        public NewMasterProjectFileFoundException(XDocument newMasterProjectFile)
        {
            this.newMasterProjectFile = newMasterProjectFile;
        }
    }

}
