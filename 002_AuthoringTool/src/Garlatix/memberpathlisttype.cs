using System;
using System.ComponentModel;

namespace Garlatix
{
	public class MemberPathListTypeConverter : TryParseTypeConverter<MemberPathListType>
	{
	}

	[TypeConverter(typeof(MemberPathListTypeConverter))]
	public struct MemberPathListType
	{
        public string[] ColumnMemberPaths;

        public MemberPathListType(string[] memberPaths)
        {
            ColumnMemberPaths = memberPaths;
        }

		/// <summary>
		/// Entries are split on commas without trimming, so "Ip, Mask" yields " Mask", which
		/// matches no column.
		/// </summary>
		static public bool TryParse(string value, out MemberPathListType list)
		{
			if (string.IsNullOrEmpty (value))
			{
				list = new MemberPathListType (null);
				return false;
			}

			list = new MemberPathListType (value.Split (','));
			return true;
		}
	}
}
