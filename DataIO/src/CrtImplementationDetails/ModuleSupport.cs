/*
 * Supports loading and unloading of a C++ module. A set of serializable exception types reports
 * load failures, and ModuleUninitializer collects cleanup callbacks to run when the application
 * domain unloads or the process exits. ModuleUninitializer is a single instance built by its
 * static constructor, which first creates the shared lock and then the instance. The instance's
 * constructor subscribes SingletonDomainUnload to both AppDomain events. AddHandler pushes each
 * callback onto the underlying Stack under that lock, and SingletonDomainUnload later walks the
 * stack under the same lock, so callbacks run newest first. The CppInlineNamespaceAttribute
 * classes are assembly-level markers whose constructors keep nothing.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Serialization;
using System.Security;
using System.Threading;

namespace CrtImplementationDetails
{
	/// <summary>
	/// Because it is declared in this namespace, this type hides System.Exception here, which is
	/// why the other types below name their base as global::System.Exception.
	/// </summary>
	[Serializable]
	internal class Exception : global::System.Exception
	{
		protected Exception(global::System.Runtime.Serialization.SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
		public Exception(string message, global::System.Exception innerException) : base(message, innerException)
		{
		}
		public Exception(string message) : base(message)
		{
		}
	}
    [Serializable]
    internal class ModuleLoadException : global::System.Exception
    {
        /// <summary>
        /// Message text for a failure raised while the primary load failure was still being
        /// handled.
        /// </summary>
        public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";

        protected ModuleLoadException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public ModuleLoadException(string message, global::System.Exception innerException)
            : base(message, innerException)
        {
        }

        public ModuleLoadException(string message)
            : base(message)
        {
        }
    }
    [Serializable]
    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        /// <summary>
        /// Placeholders: {0} is the runtime type, {1} the message, {2} the inner (primary)
        /// exception text and {3} the nested exception text; each exception section is wrapped in
        /// start and end marker lines.
        /// </summary>
        private const string formatString = "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";

        public global::System.Exception NestedException { get; set; }

        protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Reads the same "NestedException" key that GetObjectData writes;
            // SerializationInfo.GetValue throws if the entry is missing, so both keys must stay
            // identical.
            this.NestedException = (global::System.Exception)info.GetValue("NestedException", typeof(global::System.Exception));
            GC.KeepAlive(this);
        }

        public ModuleLoadExceptionHandlerException(string message, global::System.Exception innerException, global::System.Exception nestedException)
            : base(message, innerException)
        {
            this.NestedException = nestedException;
        }

        public override string ToString()
        {
            // A null inner or nested exception becomes an empty string, so formatting never fails
            // on them; with no inner exception, for example, nothing appears between the primary
            // section's marker lines.
            string inner = this.InnerException != null ? this.InnerException.ToString() : string.Empty;
            string nested = this.NestedException != null ? this.NestedException.ToString() : string.Empty;
            string text = string.Format(formatString, this.GetType(), this.Message ?? string.Empty, inner ?? string.Empty, nested ?? string.Empty);
            // Keeps this instance reachable until the formatted text is complete.
            GC.KeepAlive(this);
            return text;
        }

        [SecurityCritical]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Stored after the base data so that a deserialized copy gets back its nested
            // exception as well as the message and inner exception.
            info.AddValue("NestedException", this.NestedException, typeof(global::System.Exception));
            GC.KeepAlive(this);
        }
    }
    /// <summary>
    /// Inherits the non-generic Stack, so items are stored as object and cast back to EventHandler
    /// by the foreach in SingletonDomainUnload; a non-EventHandler item pushed through the
    /// inherited Push would make that cast throw.
    /// </summary>
    internal class ModuleUninitializer : System.Collections.Stack
    {
        /// <summary>
        /// Shared by AddHandler and SingletonDomainUnload so that registering and running callbacks
        /// never overlap.
        /// </summary>
        private static object @lock;

        internal static ModuleUninitializer _ModuleUninitializer;

        [SecuritySafeCritical]
		internal void AddHandler(EventHandler handler)
		{
			// Monitor.Enter sets lockTaken only once the lock is held, so the finally block
			// releases the lock only if it was really acquired, even if Enter itself fails.
			bool lockTaken = false;
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
				RuntimeHelpers.PrepareConstrainedRegions();
				Monitor.Enter(@lock, ref lockTaken);
				// Prepares the delegate's target ahead of time so that it can later be invoked
				// inside the constrained region at unload.
				RuntimeHelpers.PrepareDelegate(handler);
				base.Push(handler);
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(@lock);
				}
			}
		}

		[SecurityCritical]
		static ModuleUninitializer()
		{
			// The lock must exist before the instance is created, since every AddHandler call on
			// that instance takes it.
			@lock = new object();
			ModuleUninitializer._ModuleUninitializer = new ModuleUninitializer();
		}

		[SecuritySafeCritical]
		private ModuleUninitializer()
		{
			// One handler serves both events, so whichever of them is raised runs the registered
			// callbacks.
			EventHandler eventHandler = new EventHandler(this.SingletonDomainUnload);
			AppDomain.CurrentDomain.DomainUnload += eventHandler;
			AppDomain.CurrentDomain.ProcessExit += eventHandler;
		}

		[PrePrepareMethod]
		[SecurityCritical]
		private void SingletonDomainUnload(object source, EventArgs arguments)
		{
			bool lockTaken = false;
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
				RuntimeHelpers.PrepareConstrainedRegions();
				Monitor.Enter(@lock, ref lockTaken);
				// Handlers are enumerated, not popped, so they stay on the stack after running; an
				// exception from one handler stops the loop, but the finally block still releases
				// the lock.
				foreach (EventHandler handler in this)
				{
					handler.Invoke(source, arguments);
				}
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(@lock);
				}
			}
		}
	}
    /// <summary>
    /// Has no message of its own, because the parameterless constructor leaves the base default
    /// message.
    /// </summary>
    [Serializable]
    internal class OpenMPWithMultipleAppdomainsException : global::System.Exception
    {
        protected OpenMPWithMultipleAppdomainsException(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        public OpenMPWithMultipleAppdomainsException()
        {
        }
    }
}
namespace vc.cppcli.attributes.j
{
    using System;

    /// <summary>
    /// Can be applied many times to one assembly; the constructor stores nothing, so the attribute
    /// exists only as metadata carrying its argument.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple=true)]
    internal class CppInlineNamespaceAttribute : Attribute
    {
        public CppInlineNamespaceAttribute(string inlineNamespace)
        {
        }
    }
}

namespace vc.cppcli.attributes.l
{
    using System;

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple=true)]
    internal class CppInlineNamespaceAttribute : Attribute
    {
        public CppInlineNamespaceAttribute(string inlineNamespace)
        {
        }
    }
}

namespace vc.cppcli.attributes.i
{
    using System;

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple=true)]
    internal class CppInlineNamespaceAttribute : Attribute
    {
        public CppInlineNamespaceAttribute(string inlineNamespace)
        {
        }
    }
}

namespace vc.cppcli.attributes.p
{
    using System;

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple=true)]
    internal class CppInlineNamespaceAttribute : Attribute
    {
        public CppInlineNamespaceAttribute(string inlineNamespace)
        {
        }
    }
}

namespace vc.cppcli.attributes.k
{
    using System;

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple=true)]
    internal class CppInlineNamespaceAttribute : Attribute
    {
        public CppInlineNamespaceAttribute(string inlineNamespace)
        {
        }
    }
}

namespace vc.cppcli.attributes.h
{
    using System;

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple=true)]
    internal class CppInlineNamespaceAttribute : Attribute
    {
        public CppInlineNamespaceAttribute(string inlineNamespace)
        {
        }
    }
}

namespace vc.cppcli.attributes.g
{
    using System;

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple=true)]
    internal class CppInlineNamespaceAttribute : Attribute
    {
        public CppInlineNamespaceAttribute(string inlineNamespace)
        {
        }
    }
}

namespace vc.cppcli.attributes.e
{
    using System;

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple=true)]
    internal class CppInlineNamespaceAttribute : Attribute
    {
        public CppInlineNamespaceAttribute(string inlineNamespace)
        {
        }
    }
}

namespace vc.cppcli.attributes.o
{
    using System;

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple=true)]
    internal class CppInlineNamespaceAttribute : Attribute
    {
        public CppInlineNamespaceAttribute(string inlineNamespace)
        {
        }
    }
}

namespace vc.cppcli.attributes.m
{
    using System;

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple=true)]
    internal class CppInlineNamespaceAttribute : Attribute
    {
        public CppInlineNamespaceAttribute(string inlineNamespace)
        {
        }
    }
}
