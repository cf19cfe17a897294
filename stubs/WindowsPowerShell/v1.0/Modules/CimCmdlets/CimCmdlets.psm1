# Stand-in for Windows' CimCmdlets over WMI: Get-CimInstance for the two classes that Audit.ps1 and the busy check read, from /proc and the runtime.
function Get-CimInstance([string]$ClassName){
switch($ClassName){
'Win32_OperatingSystem'{$m=@{};Get-Content /proc/meminfo|ForEach-Object{$k,$v=$_ -split ':\s+';$m[$k]=[uint64]($v -replace '\D','')};[pscustomobject]@{Caption=[Runtime.InteropServices.RuntimeInformation]::OSDescription;Version=[Environment]::OSVersion.Version.ToString();TotalVisibleMemorySize=$m.MemTotal;FreePhysicalMemory=$m.MemAvailable}}
'Win32_Processor'{$n=(Select-String -Path /proc/cpuinfo -Pattern '^model name\s*:\s*(.*)' -List).Matches;[pscustomobject]@{Name=if($n){$n[0].Groups[1].Value}else{"$([Runtime.InteropServices.RuntimeInformation]::ProcessArchitecture)"};LoadPercentage=[math]::Min(100,[int](100*[double]((Get-Content /proc/loadavg) -split ' ')[0]/[Environment]::ProcessorCount))}}
default{throw "Get-CimInstance: class $ClassName is not in this stand-in"}}}
