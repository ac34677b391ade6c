namespace AuthoringTool.Service
{
	public class DisconnectRequest : ServicePipeRequest
	{
		public override ServicePipeConstants.CommandId CommandId
		{
			get
			{
				return ServicePipeConstants.CommandId.Disconnect;
			}
		}

		protected override byte[] GetData()
		{
			// With no data part, the packet is the 16-byte header alone.
			return null;
		}
	}
}
