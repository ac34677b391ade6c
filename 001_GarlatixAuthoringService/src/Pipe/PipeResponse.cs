namespace Garlatix.AuthoringService.Pipe
{
  public class PipeResponse
  {
    public CommandId CommandId { get; private set; }
    
    public byte[] Data { get; private set; }

    public ResultCode ResultCode { get; }

    public PipeResponse(CommandId id, ResultCode resultCode, byte[] data)
    {
      CommandId = id;
      ResultCode = resultCode;
      Data = data;

      // Logs every reply, including those built through the shorter overload.
      Log.SystemLogManager.WriteDebug("PipeResponse for {0} resultCode {1}", id, resultCode);
    }

    /// <summary>
    /// Leaves Data null, so consumers must handle replies that carry no payload.
    /// </summary>
    public PipeResponse(CommandId id, ResultCode resultCode) : this(id, resultCode, null) { }
  }
}
