/*
 * Adds one m_sFile string to Base; DigitizedLine derives from this class.
 */
using System;

namespace Alvetro.Common.Model.Topping
{
    public class ToppingBase:Base
    {
       public String m_sFile { get; set; }   
    }
}
