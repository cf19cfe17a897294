using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceProcess;
using System.Web.Script.Serialization;
namespace SupportCommand {
internal static class Program{public static string ConfigPath=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),"SupportCommand","consent.json");
public static Dictionary<string,object> Load(){return File.Exists(ConfigPath)?Json.Decode(File.ReadAllText(ConfigPath)):null;}
static void Main(){ServiceBase.Run(new MonitoringService());}}
internal static class Json{public static string Encode(object data){return new JavaScriptSerializer().Serialize(data);}
public static Dictionary<string,object> Decode(string text){return new JavaScriptSerializer().Deserialize<Dictionary<string,object>>(text);}
public static string S(Dictionary<string,object> data,string key,string fallback){object value;return data!=null&&data.TryGetValue(key,out value)&&value!=null?value.ToString():fallback;}}
}
