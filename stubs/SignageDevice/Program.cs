// Stand-in for a signage player (no real player can be had here): it plays one or more devices,
// each on its own loopback address, with an SNMP v1 agent on UDP 161 and the SXFTC server on
// HTTPS 443 (Kestrel, with a self-signed certificate made at start).
// Each argument names one device; every key may be left out:
//   ip=127.0.0.2,password=password,storage=/tmp/signage-127.0.0.2,capacity=1073741824,
//   mac=00:00:7F:00:00:02,model=SignageDevice,host=signage-2,ftc=1.1,firmware=1.0.0
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using SignageDevice;

var devices = args.Select(arg => new Device(arg.Split(',').Select(pair => pair.Split('=', 2)).ToDictionary(pair => pair[0], pair => pair.Length > 1 ? pair[1] : "")))
    .ToDictionary(device => device.Ip);

using var rsa = RSA.Create(2048);
var certificate = new CertificateRequest("CN=SignageDevice", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
    .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));

var builder = WebApplication.CreateSlimBuilder();
builder.Logging.ClearProviders();
builder.WebHost.ConfigureKestrel(options =>
{
    options.Limits.MaxRequestBodySize = null;
    foreach (var ip in devices.Keys)
        options.Listen(IPAddress.Parse(ip), 443, listen => listen.UseHttps(certificate));
});
var app = builder.Build();

app.Map("/sxftc", async context =>
{
    var device = devices[context.Connection.LocalIpAddress.ToString()];
    var command = (string)context.Request.Query["C"];
    var expected = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("root:" + device.Password));
    if (command != "GetStatus" && command != "SetSysTime" && context.Request.Headers.Authorization != expected)
    {
        context.Response.StatusCode = StatusCodes.Status401Unauthorized;
        return;
    }
    var body = new MemoryStream();
    await context.Request.Body.CopyToAsync(body);
    await context.Response.Body.WriteAsync(device.Execute(command, key => context.Request.Query[key], body.ToArray()));
});

await app.StartAsync();
var agents = devices.Values.Select(device => new SnmpAgent(device).RunAsync()).ToList();
Console.WriteLine("ready: " + string.Join(" ", devices.Keys));
await await Task.WhenAny(agents.Append(app.WaitForShutdownAsync()));
