using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;
using System.Collections;
using ComTypes = System.Runtime.InteropServices.ComTypes;

namespace SpeechLib {
		/// <summary>
		/// This designates the SpeechRunState. 
		/// </summary>

		[System.Runtime.InteropServices.TypeIdentifierAttribute("d3c4a7f2-7d27-4332-b41f-593d71e16db1", "SpeechLib.SpeechRunState")]
		public enum SpeechRunState
		{
			/// <summary>
			/// This designates SRSEDone. 
			/// </summary>

			SRSEDone = 1,
			/// <summary>
			/// This designates SRSEIsSpeaking. 
			/// </summary>

			SRSEIsSpeaking = 2
		}

		/// <summary>
		/// The ISpeechObjectTokens interface enables your application to enumerate a collection of object tokens, such as the available voices, one at a time. 
		/// </summary>

        [Guid("9285B776-2E7B-4BC0-B53E-580EB6FA967F")]
        [ComImport]
        [TypeIdentifier]
        [DefaultMember("Item")]
		public interface ISpeechObjectTokens : System.Collections.IEnumerable
		{
			/// <summary>
			/// Retrieve an enumerator. 
			/// </summary>
			[DispId(-4)]
			[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
			new System.Collections.IEnumerator GetEnumerator();
		}

		/// <summary>
		/// You use the read-only ISpeechVoice::Status attribute to determine the status of a Voice object's various attributes. The attribute returns an ISpeechVoiceStatus interface.
		/// </summary>

        [TypeIdentifier, ComImport, Guid("8BE47B07-57F6-11D2-9EEE-00C04F797396")]
		public interface ISpeechVoiceStatus
		{
			/// <summary>
			/// This attribute retrieves the Voice object's speaking status. 
			/// </summary>

			SpeechRunState RunningState
			{
				// DispId 4 must match the dispatch id of the speech engine's Status.RunningState
				// property, because the COM call is bound by this id and not by the member name.
				// The value reads as SRSEIsSpeaking (2) while the voice is talking and SRSEDone
				// (1) once it has finished, so polling it tells whether a voice is still speaking.
				[DispId(4)]
				get;
			}
		}
	}
