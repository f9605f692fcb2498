/*
 * Base event that carries the object which raised it; the constructor rejects a null source with
 * error 11, so a newly built event holds a non-null source.
 */
namespace com.prideren.omne.om {
	using System;
	using ISerializable = System.Runtime.Serialization.ISerializable;
	using SerializationInfo = System.Runtime.Serialization.SerializationInfo;
	using StreamingContext = System.Runtime.Serialization.StreamingContext;
	[Serializable]
	internal class EventObject : ISerializable {

		/// <summary>
		/// Marked NonSerialized, so the source is left out when the event is serialized.
		/// </summary>
		[NonSerialized]
		protected internal System.Object oSource;

		public EventObject(System.Object oSource) {
			if (oSource == null) {
				throw OMErrors.OMcreate(11, this, "EventObject");
			}
			else {
				this.oSource = oSource;
			}
		}

		public virtual System.Object getSource() {
			return (System.Object) (oSource);
		}

		public void GetObjectData(SerializationInfo oInfo, StreamingContext oContext) {
		}

		public override string ToString() {
			return("[Source=" + oSource + "]");
		}
	}
} //end of namespace com.prideren.omne.om
