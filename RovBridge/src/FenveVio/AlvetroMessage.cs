/*
 * Defines an envelope message that holds at most one of eight sub-message kinds at a time, plus
 * the static holder that builds its protobuf descriptor. All eight kinds share one object field,
 * and a case enum records which kind it holds. The holder's static constructor reads the eight
 * descriptors this one depends on before parsing its own bytes, and the message's Descriptor
 * property reads its type from the result. Writing runs WriteTo then InternalWriteTo, and parsing
 * runs MergeFrom(CodedInputStream) then InternalMergeFrom. These, along with CalculateSize,
 * Equals, GetHashCode and the copy constructor, branch on messageContentCase_ so only the active
 * sub-message is touched.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace FenveVio {

	/// <summary>Holder for reflection information generated from AlvetroMessage.proto</summary>
	public static class AlvetroMessageReflection {
		#region Descriptor
		/// <summary>File descriptor for AlvetroMessage.proto</summary>
		public static pbr::FileDescriptor Descriptor {
			get { return descriptor; }
		}
		/// <summary>
		/// Assigned once by the static constructor, which the runtime runs before the first access
		/// to Descriptor, so the getter never sees it unassigned.
		/// </summary>
		private static pbr::FileDescriptor descriptor;
		static AlvetroMessageReflection() {
			// The concatenated base64 text decodes to the serialized descriptor bytes that
			// FromGeneratedCode parses below.
			byte[] descriptorData = global::System.Convert.FromBase64String(
					string.Concat(
						"ChFFaXZhTWVzc2FnZS5wcm90bxISRWVsdW1lRWl2YVByb3RvY29sGhJBbGFy",
						"bU1lc3NhZ2UucHJvdG8aEkFsaXZlTWVzc2FnZS5wcm90bxoWVG9wT2ZQaXBl",
						"TWVzc2FnZS5wcm90bxoXTmF2aWdhdGlvbk1lc3NhZ2UucHJvdG8aEkltYWdl",
						"TWVzc2FnZS5wcm90bxoRSW5mb01lc3NhZ2UucHJvdG8aFk9ic3RhY2xlc01l",
						"c3NhZ2UucHJvdG8aHlNldHVwUGlwZURpYW1ldGVyTWVzc2FnZS5wcm90byKl",
						"BAoLRWl2YU1lc3NhZ2USOQoNYWxhcm1fbWVzc2FnZRgBIAEoCzIgLkVlbHVt",
						"ZUVpdmFQcm90b2NvbC5BbGFybU1lc3NhZ2VIABI5Cg1hbGl2ZV9tZXNzYWdl",
						"GAIgASgLMiAuRWVsdW1lRWl2YVByb3RvY29sLkFsaXZlTWVzc2FnZUgAEkMK",
						"E3RvcF9vZl9waXBlX21lc3NhZ2UYBCABKAsyJC5FZWx1bWVFaXZhUHJvdG9j",
						"b2wuVG9wT2ZQaXBlTWVzc2FnZUgAEkMKEm5hdmlnYXRpb25fbWVzc2FnZRgF",
						"IAEoCzIlLkVlbHVtZUVpdmFQcm90b2NvbC5OYXZpZ2F0aW9uTWVzc2FnZUgA",
						"EjkKDWltYWdlX21lc3NhZ2UYBiABKAsyIC5FZWx1bWVFaXZhUHJvdG9jb2wu",
						"SW1hZ2VNZXNzYWdlSAASNwoMaW5mb19tZXNzYWdlGAcgASgLMh8uRWVsdW1l",
						"RWl2YVByb3RvY29sLkluZm9NZXNzYWdlSAASQQoRb2JzdGFjbGVzX21lc3Nh",
						"Z2UYCCABKAsyJC5FZWx1bWVFaXZhUHJvdG9jb2wuT2JzdGFjbGVzTWVzc2Fn",
						"ZUgAEk0KFXBpcGVfZGlhbWV0ZXJfbWVzc2FnZRgJIAEoCzIsLkVlbHVtZUVp",
						"dmFQcm90b2NvbC5TZXR1cFBpcGVEaWFtZXRlck1lc3NhZ2VIAEIQCg5NZXNz",
						"YWdlQ29udGVudEIVqgISRWVsdW1lRWl2YVByb3RvY29sYgZwcm90bzM="));
			// Building the dependency array reads each referenced class's Descriptor, which runs
			// those static constructors first. The property-name list maps the message's fields to
			// its CLR properties, and "MessageContent" names the single oneof.
			descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
					new pbr::FileDescriptor[] { global::FenveVio.AlarmMessageReflection.Descriptor, global::FenveVio.AliveMessageReflection.Descriptor, global::FenveVio.TopOfPipeMessageReflection.Descriptor, global::FenveVio.NavigationMessageReflection.Descriptor, global::FenveVio.ImageMessageReflection.Descriptor, global::FenveVio.InfoMessageReflection.Descriptor, global::FenveVio.ObstaclesMessageReflection.Descriptor, global::FenveVio.SetupPipeDiameterMessageReflection.Descriptor, },
					new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
						new pbr::GeneratedClrTypeInfo(typeof(global::FenveVio.AlvetroMessage), global::FenveVio.AlvetroMessage.Parser, new[]{ "AlarmMessage", "AliveMessage", "TopOfPipeMessage", "NavigationMessage", "ImageMessage", "InfoMessage", "ObstaclesMessage", "PipeDiameterMessage" }, new[]{ "MessageContent" }, null, null, null)
					}));
		}
		#endregion

	}
	#region Messages
	/// <summary>
	/// Every public accessor for the eight kinds reads and writes the same messageContent_ slot, so
	/// assigning one kind silently replaces any other.
	/// </summary>
	public sealed class AlvetroMessage : pb::IMessage<AlvetroMessage>
	    , pb::IBufferMessage
	    , pb::IDeepCloneable<AlvetroMessage>
	    , global::System.IEquatable<AlvetroMessage>
	{
		/// <summary>
		/// Holds input fields that InternalMergeFrom did not recognize, so they survive cloning,
		/// merging and re-serialization. It stays null until the first such field is read.
		/// </summary>
		private pb::UnknownFieldSet _unknownFields;
		/// <summary>Field number for the "alarm_message" field.</summary>
		public const int AlarmMessageFieldNumber = 1;

		/// <summary>Field number for the "alive_message" field.</summary>
		public const int AliveMessageFieldNumber = 2;

		/// <summary>Field number for the "top_of_pipe_message" field.</summary>
		public const int TopOfPipeMessageFieldNumber = 4;

		/// <summary>Field number for the "navigation_message" field.</summary>
		public const int NavigationMessageFieldNumber = 5;

		/// <summary>Field number for the "image_message" field.</summary>
		public const int ImageMessageFieldNumber = 6;

		/// <summary>Field number for the "info_message" field.</summary>
		public const int InfoMessageFieldNumber = 7;

		/// <summary>Field number for the "obstacles_message" field.</summary>
		public const int ObstaclesMessageFieldNumber = 8;

		/// <summary>Field number for the "pipe_diameter_message" field.</summary>
		public const int PipeDiameterMessageFieldNumber = 9;

		/// <summary>
		/// Shared storage for whichever sub-message is active; the typed getters cast it only after
		/// checking that messageContentCase_ names their kind.
		/// </summary>
		private object messageContent_;
		/// <summary>Enum of possible cases for the "message_content" oneof.</summary>
		public enum MessageContentOneofCase {
			/// <summary>
			/// None is the state of a new message, and also the state after ClearMessageContent or
			/// after assigning null to any of the eight properties.
			/// </summary>
			None = 0,
			AlarmMessage = 1,
			AliveMessage = 2,
			/// <summary>
			/// The enum values equal the field numbers, so 3 is skipped here just as no field uses
			/// number 3.
			/// </summary>
			TopOfPipeMessage = 4,
			NavigationMessage = 5,
			ImageMessage = 6,
			InfoMessage = 7,
			ObstaclesMessage = 8,
			PipeDiameterMessage = 9,
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public static pb::MessageParser<AlvetroMessage> Parser { get { return _parser; } }
		/// <summary>
		/// Each parse starts from a fresh empty instance created by this factory and merges the
		/// input into it.
		/// </summary>
		private static readonly pb::MessageParser<AlvetroMessage> _parser = new pb::MessageParser<AlvetroMessage>(() => new AlvetroMessage());

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public static pbr::MessageDescriptor Descriptor {
			// Index 0 is used because this is the only message type registered in the file
			// descriptor built above.
			get { return global::FenveVio.AlvetroMessageReflection.Descriptor.MessageTypes[0]; }
		}

		pbr::MessageDescriptor pb::IMessage.Descriptor {
			[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
			get { return Descriptor; }
		}

		/// <summary>
		/// Starts with the content at None and _unknownFields null, the state the parser fills in.
		/// </summary>
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public AlvetroMessage() {
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public AlvetroMessage(AlvetroMessage other) : this() {
			// Makes a deep copy: only the active kind is cloned, so the copy does not share that
			// sub-message object with the source. When the case is None, no switch arm matches and
			// the content stays empty.
			switch (other.MessageContentCase) {
				case MessageContentOneofCase.AlarmMessage:
					AlarmMessage = other.AlarmMessage.Clone();
					break;
				case MessageContentOneofCase.AliveMessage:
					AliveMessage = other.AliveMessage.Clone();
					break;
				case MessageContentOneofCase.TopOfPipeMessage:
					TopOfPipeMessage = other.TopOfPipeMessage.Clone();
					break;
				case MessageContentOneofCase.NavigationMessage:
					NavigationMessage = other.NavigationMessage.Clone();
					break;
				case MessageContentOneofCase.ImageMessage:
					ImageMessage = other.ImageMessage.Clone();
					break;
				case MessageContentOneofCase.InfoMessage:
					InfoMessage = other.InfoMessage.Clone();
					break;
				case MessageContentOneofCase.ObstaclesMessage:
					ObstaclesMessage = other.ObstaclesMessage.Clone();
					break;
				case MessageContentOneofCase.PipeDiameterMessage:
					PipeDiameterMessage = other.PipeDiameterMessage.Clone();
					break;
			}

			// Carries over the unrecognized fields as well, so the copy serializes to the same
			// bytes as the source.
			_unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public AlvetroMessage Clone() {
			return new AlvetroMessage(this);
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public global::FenveVio.AlarmMessage AlarmMessage {
			// Returns null rather than throwing when another kind, or none, is active.
			get { return messageContentCase_ == MessageContentOneofCase.AlarmMessage ? (global::FenveVio.AlarmMessage) messageContent_ : null; }
			set {
				messageContent_ = value;
				// Assigning null clears the slot whatever kind was active. For example, setting
				// AlarmMessage to null while an AliveMessage is stored also drops the
				// AliveMessage.
				messageContentCase_ = value == null ? MessageContentOneofCase.None : MessageContentOneofCase.AlarmMessage;
			}
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public global::FenveVio.AliveMessage AliveMessage {
			get { return messageContentCase_ == MessageContentOneofCase.AliveMessage ? (global::FenveVio.AliveMessage) messageContent_ : null; }
			set {
				messageContent_ = value;
				messageContentCase_ = value == null ? MessageContentOneofCase.None : MessageContentOneofCase.AliveMessage;
			}
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public global::FenveVio.TopOfPipeMessage TopOfPipeMessage {
			get { return messageContentCase_ == MessageContentOneofCase.TopOfPipeMessage ? (global::FenveVio.TopOfPipeMessage) messageContent_ : null; }
			set {
				messageContent_ = value;
				messageContentCase_ = value == null ? MessageContentOneofCase.None : MessageContentOneofCase.TopOfPipeMessage;
			}
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public global::FenveVio.NavigationMessage NavigationMessage {
			get { return messageContentCase_ == MessageContentOneofCase.NavigationMessage ? (global::FenveVio.NavigationMessage) messageContent_ : null; }
			set {
				messageContent_ = value;
				messageContentCase_ = value == null ? MessageContentOneofCase.None : MessageContentOneofCase.NavigationMessage;
			}
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public global::FenveVio.ImageMessage ImageMessage {
			get { return messageContentCase_ == MessageContentOneofCase.ImageMessage ? (global::FenveVio.ImageMessage) messageContent_ : null; }
			set {
				messageContent_ = value;
				messageContentCase_ = value == null ? MessageContentOneofCase.None : MessageContentOneofCase.ImageMessage;
			}
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public global::FenveVio.InfoMessage InfoMessage {
			get { return messageContentCase_ == MessageContentOneofCase.InfoMessage ? (global::FenveVio.InfoMessage) messageContent_ : null; }
			set {
				messageContent_ = value;
				messageContentCase_ = value == null ? MessageContentOneofCase.None : MessageContentOneofCase.InfoMessage;
			}
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public global::FenveVio.ObstaclesMessage ObstaclesMessage {
			get { return messageContentCase_ == MessageContentOneofCase.ObstaclesMessage ? (global::FenveVio.ObstaclesMessage) messageContent_ : null; }
			set {
				messageContent_ = value;
				messageContentCase_ = value == null ? MessageContentOneofCase.None : MessageContentOneofCase.ObstaclesMessage;
			}
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public global::FenveVio.SetupPipeDiameterMessage PipeDiameterMessage {
			// The property name differs from its type: it holds a SetupPipeDiameterMessage under
			// field 9.
			get { return messageContentCase_ == MessageContentOneofCase.PipeDiameterMessage ? (global::FenveVio.SetupPipeDiameterMessage) messageContent_ : null; }
			set {
				messageContent_ = value;
				messageContentCase_ = value == null ? MessageContentOneofCase.None : MessageContentOneofCase.PipeDiameterMessage;
			}
		}

		/// <summary>
		/// The setters and ClearMessageContent update this together with messageContent_, so the
		/// two never disagree.
		/// </summary>
		private MessageContentOneofCase messageContentCase_ = MessageContentOneofCase.None;
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public MessageContentOneofCase MessageContentCase {
			get { return messageContentCase_; }
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public void ClearMessageContent() {
			messageContentCase_ = MessageContentOneofCase.None;
			messageContent_ = null;
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public override bool Equals(object other) {
			// The as-cast turns an argument of another type into null, which the typed overload
			// then reports as unequal.
			return Equals(other as AlvetroMessage);
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public bool Equals(AlvetroMessage other) {
			if (ReferenceEquals(other, null)) {
				return false;
			}
			if (ReferenceEquals(other, this)) {
				return true;
			}
			// Inactive kinds read as null on both sides, so these checks in effect compare only
			// the active sub-message. object.Equals treats two nulls as equal.
			if (!object.Equals(AlarmMessage, other.AlarmMessage)) return false;
			if (!object.Equals(AliveMessage, other.AliveMessage)) return false;
			if (!object.Equals(TopOfPipeMessage, other.TopOfPipeMessage)) return false;
			if (!object.Equals(NavigationMessage, other.NavigationMessage)) return false;
			if (!object.Equals(ImageMessage, other.ImageMessage)) return false;
			if (!object.Equals(InfoMessage, other.InfoMessage)) return false;
			if (!object.Equals(ObstaclesMessage, other.ObstaclesMessage)) return false;
			if (!object.Equals(PipeDiameterMessage, other.PipeDiameterMessage)) return false;
			if (MessageContentCase != other.MessageContentCase) return false;
			// Unrecognized fields take part, so two messages with equal content but different
			// unknown input compare unequal.
			return Equals(_unknownFields, other._unknownFields);
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public override int GetHashCode() {
			// Example: with NavigationMessage active and hash h, the result is 1 ^ h ^ 5. XORing
			// in the case value makes equal sub-message hashes under different kinds tend to give
			// different results.
			int hash = 1;
			if (messageContentCase_ == MessageContentOneofCase.AlarmMessage) hash ^= AlarmMessage.GetHashCode();
			if (messageContentCase_ == MessageContentOneofCase.AliveMessage) hash ^= AliveMessage.GetHashCode();
			if (messageContentCase_ == MessageContentOneofCase.TopOfPipeMessage) hash ^= TopOfPipeMessage.GetHashCode();
			if (messageContentCase_ == MessageContentOneofCase.NavigationMessage) hash ^= NavigationMessage.GetHashCode();
			if (messageContentCase_ == MessageContentOneofCase.ImageMessage) hash ^= ImageMessage.GetHashCode();
			if (messageContentCase_ == MessageContentOneofCase.InfoMessage) hash ^= InfoMessage.GetHashCode();
			if (messageContentCase_ == MessageContentOneofCase.ObstaclesMessage) hash ^= ObstaclesMessage.GetHashCode();
			if (messageContentCase_ == MessageContentOneofCase.PipeDiameterMessage) hash ^= PipeDiameterMessage.GetHashCode();
			hash ^= (int) messageContentCase_;
			if (_unknownFields != null) {
				hash ^= _unknownFields.GetHashCode();
			}
			return hash;
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public override string ToString() {
			// Produces JSON text for diagnostics, not the binary wire form.
			return pb::JsonFormatter.ToDiagnosticString(this);
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public void WriteTo(pb::CodedOutputStream output) {
			// The stream calls back into InternalWriteTo below.
			output.WriteRawMessage(this);
		}
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
			// Each raw tag is the field number × 8 + 2, the length-delimited wire type: field 1
			// gives 10, 2 gives 18, 4 gives 34, up to field 9 giving 74. Only the branch matching
			// messageContentCase_ runs, so at most one sub-message is written, followed by any
			// unknown fields.
			if (messageContentCase_ == MessageContentOneofCase.AlarmMessage) {
				output.WriteRawTag(10);
				output.WriteMessage(AlarmMessage);
			}
			if (messageContentCase_ == MessageContentOneofCase.AliveMessage) {
				output.WriteRawTag(18);
				output.WriteMessage(AliveMessage);
			}
			if (messageContentCase_ == MessageContentOneofCase.TopOfPipeMessage) {
				output.WriteRawTag(34);
				output.WriteMessage(TopOfPipeMessage);
			}
			if (messageContentCase_ == MessageContentOneofCase.NavigationMessage) {
				output.WriteRawTag(42);
				output.WriteMessage(NavigationMessage);
			}
			if (messageContentCase_ == MessageContentOneofCase.ImageMessage) {
				output.WriteRawTag(50);
				output.WriteMessage(ImageMessage);
			}
			if (messageContentCase_ == MessageContentOneofCase.InfoMessage) {
				output.WriteRawTag(58);
				output.WriteMessage(InfoMessage);
			}
			if (messageContentCase_ == MessageContentOneofCase.ObstaclesMessage) {
				output.WriteRawTag(66);
				output.WriteMessage(ObstaclesMessage);
			}
			if (messageContentCase_ == MessageContentOneofCase.PipeDiameterMessage) {
				output.WriteRawTag(74);
				output.WriteMessage(PipeDiameterMessage);
			}
			if (_unknownFields != null) {
				_unknownFields.WriteTo(ref output);
			}
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public int CalculateSize() {
			// Mirrors InternalWriteTo branch for branch, so the computed size matches what is
			// written.
			int size = 0;
			if (messageContentCase_ == MessageContentOneofCase.AlarmMessage) {
				// The 1 is the tag byte, since every tag here is below 128 and fits in one varint
				// byte; ComputeMessageSize adds the length prefix to the sub-message's own size.
				// Example: a 20-byte AlarmMessage counts as 1 + 1 + 20 = 22.
				size += 1 + pb::CodedOutputStream.ComputeMessageSize(AlarmMessage);
			}
			if (messageContentCase_ == MessageContentOneofCase.AliveMessage) {
				size += 1 + pb::CodedOutputStream.ComputeMessageSize(AliveMessage);
			}
			if (messageContentCase_ == MessageContentOneofCase.TopOfPipeMessage) {
				size += 1 + pb::CodedOutputStream.ComputeMessageSize(TopOfPipeMessage);
			}
			if (messageContentCase_ == MessageContentOneofCase.NavigationMessage) {
				size += 1 + pb::CodedOutputStream.ComputeMessageSize(NavigationMessage);
			}
			if (messageContentCase_ == MessageContentOneofCase.ImageMessage) {
				size += 1 + pb::CodedOutputStream.ComputeMessageSize(ImageMessage);
			}
			if (messageContentCase_ == MessageContentOneofCase.InfoMessage) {
				size += 1 + pb::CodedOutputStream.ComputeMessageSize(InfoMessage);
			}
			if (messageContentCase_ == MessageContentOneofCase.ObstaclesMessage) {
				size += 1 + pb::CodedOutputStream.ComputeMessageSize(ObstaclesMessage);
			}
			if (messageContentCase_ == MessageContentOneofCase.PipeDiameterMessage) {
				size += 1 + pb::CodedOutputStream.ComputeMessageSize(PipeDiameterMessage);
			}
			if (_unknownFields != null) {
				size += _unknownFields.CalculateSize();
			}
			return size;
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public void MergeFrom(AlvetroMessage other) {
			// A null source is ignored rather than throwing.
			if (other == null) {
				return;
			}
			// If the source's kind matches the one held here, its fields merge into the existing
			// sub-message. If a different kind was held, the getter returns null, so a new empty
			// instance replaces the old content and receives the merge. A source whose case is
			// None leaves this content unchanged.
			switch (other.MessageContentCase) {
				case MessageContentOneofCase.AlarmMessage:
					if (AlarmMessage == null) {
						AlarmMessage = new global::FenveVio.AlarmMessage();
					}
					AlarmMessage.MergeFrom(other.AlarmMessage);
					break;
				case MessageContentOneofCase.AliveMessage:
					if (AliveMessage == null) {
						AliveMessage = new global::FenveVio.AliveMessage();
					}
					AliveMessage.MergeFrom(other.AliveMessage);
					break;
				case MessageContentOneofCase.TopOfPipeMessage:
					if (TopOfPipeMessage == null) {
						TopOfPipeMessage = new global::FenveVio.TopOfPipeMessage();
					}
					TopOfPipeMessage.MergeFrom(other.TopOfPipeMessage);
					break;
				case MessageContentOneofCase.NavigationMessage:
					if (NavigationMessage == null) {
						NavigationMessage = new global::FenveVio.NavigationMessage();
					}
					NavigationMessage.MergeFrom(other.NavigationMessage);
					break;
				case MessageContentOneofCase.ImageMessage:
					if (ImageMessage == null) {
						ImageMessage = new global::FenveVio.ImageMessage();
					}
					ImageMessage.MergeFrom(other.ImageMessage);
					break;
				case MessageContentOneofCase.InfoMessage:
					if (InfoMessage == null) {
						InfoMessage = new global::FenveVio.InfoMessage();
					}
					InfoMessage.MergeFrom(other.InfoMessage);
					break;
				case MessageContentOneofCase.ObstaclesMessage:
					if (ObstaclesMessage == null) {
						ObstaclesMessage = new global::FenveVio.ObstaclesMessage();
					}
					ObstaclesMessage.MergeFrom(other.ObstaclesMessage);
					break;
				case MessageContentOneofCase.PipeDiameterMessage:
					if (PipeDiameterMessage == null) {
						PipeDiameterMessage = new global::FenveVio.SetupPipeDiameterMessage();
					}
					PipeDiameterMessage.MergeFrom(other.PipeDiameterMessage);
					break;
			}

			// Unrecognized fields from the source are added to this message's set.
			_unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		public void MergeFrom(pb::CodedInputStream input) {
			// The stream calls back into InternalMergeFrom below.
			input.ReadRawMessage(this);
		}
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
			uint tag;
			// ReadTag returns 0 at the end of the input, which ends the loop.
			while ((tag = input.ReadTag()) != 0) {
				// Tags are split into three ranges (up to 42, 43 to 58, above 58) to cut the
				// number of comparisons. A tag that matches no branch falls through to the end of
				// the loop body and is stored as unknown. This includes a known field number
				// arriving with a different wire type.
				if (tag <= 42) {
					if (tag == 10) {
						// When the same kind is already active, for example when field 1 appears
						// twice in the input, the existing content is merged in first so the later
						// bytes add to it. A different kind that was active before is discarded
						// when the setter assigns subBuilder.
						global::FenveVio.AlarmMessage subBuilder = new global::FenveVio.AlarmMessage();
						if (messageContentCase_ == MessageContentOneofCase.AlarmMessage) {
							subBuilder.MergeFrom(AlarmMessage);
						}
						input.ReadMessage(subBuilder);
						AlarmMessage = subBuilder;
						continue;
					}
					if (tag == 18) {
						global::FenveVio.AliveMessage subBuilder = new global::FenveVio.AliveMessage();
						if (messageContentCase_ == MessageContentOneofCase.AliveMessage) {
							subBuilder.MergeFrom(AliveMessage);
						}
						input.ReadMessage(subBuilder);
						AliveMessage = subBuilder;
						continue;
					}
					if (tag == 34) {
						global::FenveVio.TopOfPipeMessage subBuilder = new global::FenveVio.TopOfPipeMessage();
						if (messageContentCase_ == MessageContentOneofCase.TopOfPipeMessage) {
							subBuilder.MergeFrom(TopOfPipeMessage);
						}
						input.ReadMessage(subBuilder);
						TopOfPipeMessage = subBuilder;
						continue;
					}
					if (tag == 42) {
						global::FenveVio.NavigationMessage subBuilder = new global::FenveVio.NavigationMessage();
						if (messageContentCase_ == MessageContentOneofCase.NavigationMessage) {
							subBuilder.MergeFrom(NavigationMessage);
						}
						input.ReadMessage(subBuilder);
						NavigationMessage = subBuilder;
						continue;
					}
				}
				else {
					if (tag <= 58) {
						if (tag == 50) {
							global::FenveVio.ImageMessage subBuilder = new global::FenveVio.ImageMessage();
							if (messageContentCase_ == MessageContentOneofCase.ImageMessage) {
								subBuilder.MergeFrom(ImageMessage);
							}
							input.ReadMessage(subBuilder);
							ImageMessage = subBuilder;
							continue;
						}
						if (tag == 58) {
							global::FenveVio.InfoMessage subBuilder = new global::FenveVio.InfoMessage();
							if (messageContentCase_ == MessageContentOneofCase.InfoMessage) {
								subBuilder.MergeFrom(InfoMessage);
							}
							input.ReadMessage(subBuilder);
							InfoMessage = subBuilder;
							continue;
						}
					}
					else {
						if (tag == 66) {
							global::FenveVio.ObstaclesMessage subBuilder = new global::FenveVio.ObstaclesMessage();
							if (messageContentCase_ == MessageContentOneofCase.ObstaclesMessage) {
								subBuilder.MergeFrom(ObstaclesMessage);
							}
							input.ReadMessage(subBuilder);
							ObstaclesMessage = subBuilder;
							continue;
						}
						// Tag 74 is field 9 (9 × 8 + 2), parsed as a SetupPipeDiameterMessage and
						// stored through the PipeDiameterMessage setter.
						if (tag == 74) {
							global::FenveVio.SetupPipeDiameterMessage subBuilder = new global::FenveVio.SetupPipeDiameterMessage();
							if (messageContentCase_ == MessageContentOneofCase.PipeDiameterMessage) {
								subBuilder.MergeFrom(PipeDiameterMessage);
							}
							input.ReadMessage(subBuilder);
							PipeDiameterMessage = subBuilder;
							continue;
						}
					}
				}
				// This is reached only when no branch continued the loop; MergeFieldFrom reads
				// past the field and keeps it in _unknownFields.
				_unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
			}
		}

	}

	#endregion

}

#endregion Designer generated code
