namespace Garlatix.AuthoringService.Pipe
{
	/// <summary>
	/// Pipe通信呼出し時の戻り値
	/// </summary>
	public enum ResultCode : ushort
	{
        ///<summary>
        /// 失敗
        ///</summary>
        Failed = 0,
		/// <summary>
		/// 成功
		/// </summary>
		Success = 1,
	};

    /// <summary>
    /// Pipe通信データ変更の指定
    /// </summary>
    public enum UserInfoModifyType : byte
    {
        /// <summary>
        /// 追加
        /// </summary>
        Add     = 0,
        /// <summary>
        /// 更新
        /// </summary>
        Update  = 1,
        /// <summary>
        /// 削除
        /// </summary>
        Delete  = 2,
    };

}
