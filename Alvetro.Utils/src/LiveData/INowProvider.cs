/*
 * Abstracts reading the current time through a DateTime property.
 */
using System;

namespace Alvetro.Utils.LiveData
{
    public interface INowProvider
    {
        DateTime Now { get; }
    }
}
