/*
 * Decides whether devices and multi-display groups can accept a transfer from their
 * TransferStatus, and turns a transfer call's HTTP and result codes into a TransferStatus. Both
 * selection methods split their input using CanTransfer.
 */
using Garlatix.Renrenia;
using System.Linq;
using System.Net;

namespace AuthoringTool
{
	public static class TransferStatusHelper
	{
		#region 拡張メソッド

		/// <summary>
		/// Only Offline, Reserved, Preparing and Processing block a transfer; every other status,
		/// including failures and Complete, allows one.
		/// </summary>
		public static bool CanTransfer(this TransferStatus status)
		{
			return ((status != TransferStatus.Offline)
				&& (status != TransferStatus.Reserved)
				&& (status != TransferStatus.Preparing)
				&& (status != TransferStatus.Processing));
		}

		#endregion 拡張メソッド

		public static void SelectTransferableDevices(DeviceListItem[] items, out DeviceListItem[] noTransferableDevices, out DeviceListItem[] transferableDevices)
		{
			// Each item lands in exactly one of the two arrays, keeping input order.
			noTransferableDevices = items.Where(item => !item.Status.CanTransfer()).ToArray();
			transferableDevices = items.Where(item => item.Status.CanTransfer()).ToArray();
		}

		public static void SelectTransferableGroups(System.Collections.Generic.IEnumerable<MultiDisplayGroup> groups, out MultiDisplayGroup[] noTransferableGroups, out MultiDisplayGroup[] transferableGroups)
		{
			// A group is blocked if any of its devices cannot transfer; a group with no devices
			// counts as transferable.
			MultiDisplayGroup[] noTransfers = groups.Where(group => MultiDisplayGroupHelper.GetDevices(group).Select(dev => new DeviceListItem(dev)).Any(item => !item.Status.CanTransfer())).ToArray();
			noTransferableGroups = noTransfers;
			transferableGroups = groups.Where(group => !noTransfers.Contains(group)).ToArray();
		}

		public static TransferStatus GetTransferStatus(SxftcResult result)
		{
			// A non-OK HTTP status other than 401 becomes Offline without reading the result code.
			if (result.StatusCode != HttpStatusCode.OK)
			{
				if (result.StatusCode == HttpStatusCode.Unauthorized)
					return TransferStatus.AuthenticationFail;
				return TransferStatus.Offline;
			}

			var code = result.ResultCode;
			// Codes 40 through 45 inclusive fail; for example 42 returns TransferFail, while 46
			// falls through to the later checks.
			if ((40 <= (int)code) && ((int)code <= 45))
			{
				return TransferStatus.TransferFail;
			}
			if (code == SxftcResultCode.FileNotFound)
				return TransferStatus.FileNotFound;
			if ((code == SxftcResultCode.InternalError)
				|| (code == SxftcResultCode.ContentIsLocked))
			{
				return TransferStatus.TransferFail;
			}
			// Any result code not matched above counts as Complete.
			return TransferStatus.Complete;
		}
	}
}
