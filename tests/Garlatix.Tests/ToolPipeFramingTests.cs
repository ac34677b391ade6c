/*
 * Builds each request with the tool's pipe classes, cuts its bytes into header and payload and
 * hands them to the service's parser, then checks the parsed type and values. Replies go the other
 * way: they are built with the service's CreateResponse and read by the tool's parser. Where the
 * tool and the service name an enum member differently, the tests check that the numbers still
 * line up. Nothing is opened or sent; every packet stays in memory.
 */
using System;
using System.Linq;
using System.Text;
using AuthoringTool;
using AuthoringTool.Service;
using Garlatix.AuthoringService.Pipe;
using Garlatix.AuthoringService.Schedule;
using Xunit;
using ServiceProjectFileType = Garlatix.AuthoringService.Pipe.ProjectFileType;
using ToolProjectFileType = AuthoringTool.ProjectFileType;

namespace Garlatix.Tests
{
    /// <summary>
    /// The tool's pipe requests, read by the service's own parser (nothing is started), and the
    /// service's replies read by the tool.
    /// </summary>
    public class ToolPipeFramingTests
    {
        /// <summary>
        /// Frames a request the way the service reads it: the header must be valid and its size
        /// field must equal the payload length, and the payload follows the header.
        /// </summary>
        private static PipeRequest Parse(ServicePipeRequest request)
        {
            var packet = request.GetBytes();
            var header = packet.Take(PipeConstants.HeaderSize).ToArray();
            Assert.True(PipeConstants.ValidateHeader(header));
            Assert.Equal(packet.Length - PipeConstants.HeaderSize, PipeConstants.GetDataSize(header));
            // A request with no payload, such as Polling, reaches AnalyzeRequest with null rather
            // than an empty array.
            var data = packet.Length > PipeConstants.HeaderSize ? packet.Skip(PipeConstants.HeaderSize).ToArray() : null;
            return PipeRequest.AnalyzeRequest(header, data);
        }

        [Fact]
        public void ServiceReadsEveryToolRequestWithItsValues()
        {
            // Level 2 is read back as Warning, and both the message with its non-ASCII character
            // and the time survive.
            var log = Assert.IsType<Garlatix.AuthoringService.Pipe.WriteLogRequest>(Parse(new AuthoringTool.Service.WriteLogRequest(new DateTime(2024, 1, 5, 9, 30, 0), 2, "ab\u00e9")));
            Assert.Equal("ab\u00e9", log.Log.Message);
            Assert.Equal(Garlatix.AuthoringService.Log.LogLevel.Warning, log.Log.Level);
            Assert.Equal(new DateTime(2024, 1, 5, 9, 30, 0), log.Log.Date);

            // The address values come through unchanged and in order.
            var find = Assert.IsType<Garlatix.AuthoringService.Pipe.FindNodesRequest>(Parse(new AuthoringTool.Service.FindNodesRequest(new uint[] { 0x0200007F, 0x0300007F })));
            Assert.Equal(new uint[] { 0x0200007F, 0x0300007F }, find.AddressList);

            // The send type byte and the path both survive.
            var send = Assert.IsType<Garlatix.AuthoringService.Pipe.SendFilesRequest>(Parse(new AuthoringTool.Service.SendFilesRequest((byte)ServiceMediator.SendFileType.Interrupt, @"C:\tmp\send.xml")));
            Assert.Equal((byte)ServiceMediator.SendFileType.Interrupt, send.SendType);
            Assert.Equal(@"C:\tmp\send.xml", send.FilePath);

            // The tool's ProgramsXml arrives as the service's Programs.
            var save = Assert.IsType<Garlatix.AuthoringService.Pipe.SaveProjectRequest>(Parse(new AuthoringTool.Service.SaveProjectRequest(ToolProjectFileType.ProgramsXml, new byte[] { 1, 2, 3 })));
            Assert.Equal(ServiceProjectFileType.Programs, save.FileType);
            Assert.Equal(new byte[] { 1, 2, 3 }, save.ProjectData);

            // The time and the raw log bytes both survive.
            var controlLog = Assert.IsType<Garlatix.AuthoringService.Pipe.WriteControlLogRequest>(Parse(new AuthoringTool.Service.WriteControlLogRequest(new DateTime(2024, 2, 1, 12, 0, 0), new byte[] { 9, 8 })));
            Assert.Equal(new DateTime(2024, 2, 1, 12, 0, 0), controlLog.UpdateTime);
            Assert.Equal(new byte[] { 9, 8 }, controlLog.LogData);

            // The lock's life time and the Ethernet address both survive.
            var tryLock = Assert.IsType<Garlatix.AuthoringService.Pipe.TryGetLockRequest>(Parse(new AuthoringTool.Service.TryGetLockRequest("00:11:22:AA:BB:CC", 30)));
            Assert.Equal(30, tryLock.LifeTime);
            Assert.Equal("00:11:22:AA:BB:CC", tryLock.EthernetAddress);

            // Each of these four requests carries a single string.
            Assert.Equal("00:11:22:AA:BB:CC", Assert.IsType<Garlatix.AuthoringService.Pipe.ReleaseLockRequest>(Parse(new AuthoringTool.Service.ReleaseLockRequest("00:11:22:AA:BB:CC"))).EthernetAddress);
            Assert.Equal("00:11:22:AA:BB:CC", Assert.IsType<Garlatix.AuthoringService.Pipe.GetDeviceStatusRequest>(Parse(new AuthoringTool.Service.GetDeviceStatusRequest("00:11:22:AA:BB:CC"))).EthernetAddress);
            Assert.Equal("job.xml", Assert.IsType<Garlatix.AuthoringService.Pipe.CancelReserveRequest>(Parse(new AuthoringTool.Service.CancelReserveRequest("job.xml"))).ReservedPath);
            Assert.Equal("send.xml", Assert.IsType<Garlatix.AuthoringService.Pipe.CheckVolumeBeforeSendRequest>(Parse(new AuthoringTool.Service.CheckVolumeBeforeSendRequest("send.xml"))).FilePath);

            // The configuration travels as XML made from the tool's type and is read back with the
            // service's type.
            var config = Assert.IsType<Garlatix.AuthoringService.Pipe.SetConfigurationRequest>(Parse(new AuthoringTool.Service.SetConfigurationRequest(new AuthoringTool.Service.ServiceConfiguration { UseSpecificAddress = true, SpecificAddressList = { "127.0.0.2" } })));
            var serviceConfig = XmlHelper.Deserialize<Garlatix.AuthoringService.ServiceConfiguration>(config.ConfigurationData);
            Assert.True(serviceConfig.UseSpecificAddress);
            Assert.Equal(new[] { "127.0.0.2" }, serviceConfig.SpecificAddressList);

            // The status travels as XML as well: the tool's TransferResult number comes back as
            // the service's JobResult of the same name.
            var status = Assert.IsType<Garlatix.AuthoringService.Pipe.UpdateDeviceStatusRequest>(Parse(new AuthoringTool.Service.UpdateDeviceStatusRequest("00:11:22:AA:BB:CC", (int)TransferResult.DeviceAuthFail)));
            var serviceStatus = XmlHelper.Deserialize<Garlatix.AuthoringService.Schedule.DeviceStatusTag>(status.DeviceStatusData);
            Assert.Equal("00:11:22:AA:BB:CC", serviceStatus.EthernetAddress);
            Assert.Equal(JobResult.DeviceAuthFail, serviceStatus.Result);

            // Requests with no payload still parse to their own types.
            Assert.IsType<Garlatix.AuthoringService.Pipe.PollingRequest>(Parse(new AuthoringTool.Service.PollingRequest()));
            Assert.IsType<Garlatix.AuthoringService.Pipe.BackupProjectRequest>(Parse(new AuthoringTool.Service.BackupProjectRequest()));
            Assert.IsType<Garlatix.AuthoringService.Pipe.DisconnectRequest>(Parse(new AuthoringTool.Service.DisconnectRequest()));
        }

        [Fact]
        public void ProjectFileTypesAndTransferResultsHaveTheServicesNumbers()
        {
            // The tool's member names differ, such as Source and SelectorSettings, but they map to
            // the service's members.
            Assert.Equal(ServiceProjectFileType.Sources, Assert.IsType<Garlatix.AuthoringService.Pipe.LoadProjectRequest>(Parse(new AuthoringTool.Service.LoadProjectRequest(ToolProjectFileType.Source))).FileType);
            Assert.Equal(ServiceProjectFileType.Schedules, Assert.IsType<Garlatix.AuthoringService.Pipe.LoadProjectRequest>(Parse(new AuthoringTool.Service.LoadProjectRequest(ToolProjectFileType.Schedules))).FileType);
            Assert.Equal(ServiceProjectFileType.Devices, Assert.IsType<Garlatix.AuthoringService.Pipe.LoadProjectRequest>(Parse(new AuthoringTool.Service.LoadProjectRequest(ToolProjectFileType.Devices))).FileType);
            Assert.Equal(ServiceProjectFileType.Selectors, Assert.IsType<Garlatix.AuthoringService.Pipe.LoadProjectRequest>(Parse(new AuthoringTool.Service.LoadProjectRequest(ToolProjectFileType.SelectorSettings))).FileType);

            // Every TransferResult name must also exist in JobResult, or Enum.Parse throws, and
            // both members must carry the same number.
            foreach (TransferResult result in Enum.GetValues(typeof(TransferResult)))
            {
                Assert.Equal((int)(JobResult)Enum.Parse(typeof(JobResult), result.ToString()), (int)result);
            }
        }

        [Fact]
        public void ToolReadsTheServicesReplies()
        {
            // Builds a reply with the service's own framing.
            byte[] Reply(CommandId id, ResultCode code, byte[] data) => PipeConstants.CreateResponse(id, code, data);

            var name = Encoding.UTF8.GetBytes("ControlLogMap");
            var reply = Reply(CommandId.BeginReadControlLog, ResultCode.Success, name);
            // The tool's header check is given the whole reply, not just the header.
            Assert.True(ServicePipeConstants.ValidateHeader(reply));
            var header = reply.Take(ServicePipeConstants.HeaderLength).ToArray();
            // The tool splits the reply at its own header length and reads the payload as the
            // UTF-8 memory name.
            var begin = Assert.IsType<BeginReadControlLogResponse>(ServicePipeResponse.Analyze(header, reply.Skip(ServicePipeConstants.HeaderLength).ToArray()));
            Assert.True(begin.IsSuccess);
            Assert.Equal("ControlLogMap", begin.MemoryName);

            // A failed reply with no data still gives the response type for its command, with
            // IsSuccess false.
            var failed = ServicePipeResponse.Analyze(Reply(CommandId.UpdateDeviceStatus, ResultCode.Failed, null), null);
            Assert.IsType<UpdateDeviceStatusResponse>(failed);
            Assert.False(failed.IsSuccess);
        }
    }
}
