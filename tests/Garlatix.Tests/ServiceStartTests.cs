/*
 * Sends GetConfiguration through a PipeClient to the started service and checks that the reply
 * succeeds and its XML holds the defaults: broadcast on and no specific address.
 */
using Garlatix.AuthoringService;
using Garlatix.AuthoringService.Pipe;
using Xunit;

namespace Garlatix.Tests
{
    [Collection("Service")]
    public class ServiceStartTests
    {
        /// <summary>
        /// Takes the collection's fixture only so that xUnit creates it before this test runs.
        /// </summary>
        public ServiceStartTests(ServiceFixture fixture)
        {
        }

        [Fact]
        public void StartedServiceAnswersGetConfigurationWithTheDefaults()
        {
            using (var client = new PipeClient())
            {
                var (result, data) = client.Send(CommandId.GetConfiguration);
                Assert.Equal((ushort)ResultCode.Success, result);
                var config = XmlHelper.Deserialize<ServiceConfiguration>(data);
                Assert.True(config.UseBroadCastAddress);
                Assert.False(config.UseSpecificAddress);
                Assert.Empty(config.SpecificAddressList);
            }
        }
    }
}
