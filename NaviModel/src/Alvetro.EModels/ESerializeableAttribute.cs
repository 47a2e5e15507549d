using System;

namespace Alvetro.EModels
{
    /// <summary>Marks a class whose objects are saved in the project (NaviPac.cs); nothing reads it, it only marks.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ESerializeableAttribute : Attribute
    {
    }
}
