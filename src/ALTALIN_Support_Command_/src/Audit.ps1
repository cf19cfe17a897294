$os=Get-CimInstance Win32_OperatingSystem
$cpu=Get-CimInstance Win32_Processor
[pscustomobject]@{computer=[Environment]::MachineName;os=$os.Caption;version=$os.Version;cpu=@($cpu)[0].Name;load=($cpu|Measure-Object LoadPercentage -Average).Average;memoryTotalKB=$os.TotalVisibleMemorySize;memoryFreeKB=$os.FreePhysicalMemory}|ConvertTo-Json -Compress
