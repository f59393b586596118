using System;

namespace FserveHandler
{
	public partial class FServeManager
	{
		#region FServe Types
		/// <summary>
		/// The ad formats the parser knows. Each format names its identifier and the strings that
		/// open and close the trigger, sends, queues, message of the day and note fields; sends and
		/// queues read as "current/total". A format without a separator has one trigger; a field a
		/// format does not have is null and reads as "".
		/// </summary>
		private void InitializeFserveTypes()
		{
			FserveTypeArray = new FserveTypes[3];

			// [Fserve Active] - Trigger:[/ctcp Nick films & /ctcp Nick music] - Users:[0/5] -
			// Sends:[0/2] - Queues:[1/10] - Note:[Old films]
			FserveTypeArray[0] = new FserveTypes("Bracketed", "[Fserve Active]");
			FserveTypeArray[0].FserveTrigger("Trigger:[", "]", " & ");
			FserveTypeArray[0].FserveSends("Sends:[", "]");
			FserveTypeArray[0].FserveQueues("Queues:[", "]");
			FserveTypeArray[0].FserveMOTD(null, null);
			FserveTypeArray[0].FserveNote("Note:[", "]");

			// (FServe Online) Trigger:(/ctcp Nick docs) Sends:(1/3) Queues:(0/5) Message:(Welcome)
			FserveTypeArray[1] = new FserveTypes("Parenthesized", "(FServe Online)");
			FserveTypeArray[1].FserveTrigger("Trigger:(", ")", null);
			FserveTypeArray[1].FserveSends("Sends:(", ")");
			FserveTypeArray[1].FserveQueues("Queues:(", ")");
			FserveTypeArray[1].FserveMOTD("Message:(", ")");
			FserveTypeArray[1].FserveNote(null, null);

			// File Server Online Triggers:( !music - !films ) Sends:( 0/1 ) Queues:( 0/4 )
			// Note:( Ask for more ) -- channel triggers, said in the channel
			FserveTypeArray[2] = new FserveTypes("Channel trigger", "File Server Online");
			FserveTypeArray[2].FserveTrigger("Triggers:( ", " )", " - ");
			FserveTypeArray[2].FserveSends("Sends:( ", " )");
			FserveTypeArray[2].FserveQueues("Queues:( ", " )");
			FserveTypeArray[2].FserveMOTD(null, null);
			FserveTypeArray[2].FserveNote("Note:( ", " )");
		}
		#endregion
	}
}
