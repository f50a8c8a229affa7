/*
 * Event data carrying a single boolean, LimitsImageDeliveryType, fixed in the constructor and
 * exposed read-only to handlers of the matching change event.
 */
using System;
using TalviTec.MediaDEPO.Server;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
	public class LimitsImageDeliveryTypeChangedEventArgs : EventArgs
	{
		#region field
		private bool _limitsImageDeliveryType;
		#endregion

		public LimitsImageDeliveryTypeChangedEventArgs(bool limitsImageDeliveryType)
		{
			_limitsImageDeliveryType = limitsImageDeliveryType;
		}


		public bool LimitsImageDeliveryType
		{
			get { return _limitsImageDeliveryType; }
		}
	}
}
