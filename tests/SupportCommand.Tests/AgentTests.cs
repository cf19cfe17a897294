using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using Request=System.Tuple<string,string,string,byte[]>;
namespace SupportCommand.Tests {
class TestService:MonitoringService{public readonly ManualResetEventSlim Stopped=new ManualResetEventSlim();public void Start(){OnStart(null);}protected override void OnStop(){base.OnStop();Stopped.Set();}}
// The Support Command server, on 127.0.0.1: token "good" is accepted, "down" gets an error without a body, any other is revoked.
class Server:IDisposable{public readonly string Origin;public readonly BlockingCollection<Request> Requests=new BlockingCollection<Request>();readonly HttpListener listener=new HttpListener();
public Server(){TcpListener probe=new TcpListener(IPAddress.Loopback,0);probe.Start();Origin="http://127.0.0.1:"+((IPEndPoint)probe.LocalEndpoint).Port;probe.Stop();listener.Prefixes.Add(Origin+"/");listener.Start();Task.Run(Serve);}
async Task Serve(){while(true){HttpListenerContext c;try{c=await listener.GetContextAsync();}catch{return;}MemoryStream body=new MemoryStream();c.Request.InputStream.CopyTo(body);string auth=c.Request.Headers["Authorization"];Requests.Add(Tuple.Create(c.Request.Url.AbsolutePath,auth,c.Request.ContentType,body.ToArray()));bool good=auth=="Bearer good",down=auth=="Bearer down";c.Response.StatusCode=good?200:down?503:403;byte[] answer=Encoding.UTF8.GetBytes(good?"{}":down?"":"{\"error\":\"Access revoked\"}");c.Response.OutputStream.Write(answer,0,answer.Length);c.Response.Close();}}
public void Dispose(){listener.Close();}}
public class AgentTests:IDisposable{readonly Server server=new Server();
public AgentTests(){Program.ConfigPath=Path.Combine(Path.GetTempPath(),Guid.NewGuid()+".json");}
public void Dispose(){server.Dispose();File.Delete(Program.ConfigPath);}
TestService Start(string token){File.WriteAllText(Program.ConfigPath,"{\"origin\":\""+server.Origin+"/\",\"token\":\""+token+"\"}");TestService service=new TestService();service.Start();return service;}
[Fact] public void StartRefusesWithoutConsent(){Assert.Equal("Consent configuration missing",Assert.Throws<Exception>(()=>new TestService().Start()).Message);}
[Fact] public void HeartbeatPostsWithTheConsentToken(){TestService service=Start("good");try{Request request;Assert.True(server.Requests.TryTake(out request,10000));Assert.Equal("/api/support/agent/heartbeat",request.Item1);Assert.Equal("Bearer good",request.Item2);Assert.Equal("{}",Encoding.UTF8.GetString(request.Item4));}finally{service.Stop();}}
[Fact] public void RevokedSessionStopsTheServiceAndOtherErrorsDoNot(){TestService down=Start("down");try{Assert.True(server.Requests.TryTake(out _,10000));Assert.False(down.Stopped.Wait(1000));}finally{down.Stop();}Assert.True(Start("old").Stopped.Wait(10000));}
[Fact] public async Task FrameUploadsJpegAndRefusalThrows(){using(Connection connection=new Connection(server.Origin,"good")){await connection.Frame(new byte[]{1,2,3});}Request request=server.Requests.Take();Assert.Equal("/api/support/agent/frame",request.Item1);Assert.Equal("image/jpeg",request.Item3);Assert.Equal(new byte[]{1,2,3},request.Item4);using(Connection connection=new Connection(server.Origin,"old")){Assert.Equal("Screen upload unavailable",(await Assert.ThrowsAsync<Exception>(()=>connection.Frame(new byte[]{1}))).Message);}}
[Fact] public void CommandTimesOutFailsScrubbedAndCancels(){Assert.Equal("Action timed out; check its outcome before retrying.",Assert.Throws<Exception>(()=>ProcessUtil.Command("sh","-c \"exec sleep 5\"",300,true)).Message);Assert.Equal("Action failed (3): [redacted]\n",Assert.Throws<Exception>(()=>ProcessUtil.Command("sh","-c \"echo password=hunter2; exit 3\"",5000,true)).Message);Assert.Equal("ok\n",ProcessUtil.Command("sh","-c \"echo ok; exit 3\"",5000,false));using(CancellationTokenSource stop=new CancellationTokenSource(300)){Assert.Equal("Action cancelled by local Stop",Assert.Throws<Exception>(()=>ProcessUtil.Command("sh","-c \"exec sleep 5\"",5000,true,stop.Token)).Message);}}
[Fact] public void AuditReportsThisMachine(){Environment.CurrentDirectory=Stubs();Dictionary<string,object> report=(Dictionary<string,object>)Audit.Collect();Assert.Equal(Environment.MachineName,report["computer"]);Assert.True(Convert.ToInt64(report["memoryTotalKB"])>0&&Convert.ToInt64(report["memoryFreeKB"])>0);}
static string Stubs([CallerFilePath]string file=""){return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file),"../../stubs"));}}
}
