# Publishes the update history as instances of the WMI class Evritra_UpdateHistory (root\cimv2).
# Run in the folder of update_history.txt, whose lines hold id, title, status, additional info,
# version, severity and install date, separated by " %-% ".
$ErrorActionPreference = "Stop"
$class = "Evritra_UpdateHistory"
$namespace = "root\cimv2"
Get-WmiObject -Namespace $namespace -List | Where-Object { $_.Name -eq $class } | ForEach-Object { $_.Delete() }
$definition = New-Object System.Management.ManagementClass($namespace, $null, $null)
$definition["__CLASS"] = $class
foreach ($name in "Id", "Title", "Status", "AdditionalInfo", "Version", "Severity", "InstallDate") {
    $definition.Properties.Add($name, [System.Management.CimType]::String, $false)
}
$definition.Properties["Id"].Qualifiers.Add("Key", $true)
$definition.Put() | Out-Null
foreach ($line in Get-Content "update_history.txt") {
    $fields = $line -split " %-% "
    Set-WmiInstance -Namespace $namespace -Class $class -Arguments @{
        Id = $fields[0]; Title = $fields[1]; Status = $fields[2]; AdditionalInfo = $fields[3]
        Version = $fields[4]; Severity = $fields[5]; InstallDate = $fields[6]
    } | Out-Null
}
