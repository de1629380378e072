# Stand-in for Windows' print spooler: the PrintManagement cmdlets HPPrintManagement calls, on a JSON file.
$script:StatePath = if ($env:PRINTSPOOLER_STATE) { $env:PRINTSPOOLER_STATE } else { Join-Path ([IO.Path]::GetTempPath()) 'printspooler.json' }

function Read-State
{
    if ((Test-Path $script:StatePath) -and (Get-Item $script:StatePath).Length) { return Get-Content -Raw $script:StatePath | ConvertFrom-Json -AsHashtable }
    return @{ Drivers = [ordered]@{}; Ports = [ordered]@{}; Printers = [ordered]@{}; Properties = @{} }
}

function Save-State($State) { $State | ConvertTo-Json -Depth 5 | Set-Content $script:StatePath }

function Test-Entry($Table, $Name, $What)
{
    if ($Table.Contains($Name)) { return $true }
    Write-Error "The $What was not found: $Name"
    return $false
}

function Add-PrinterDriver
{
    param([Parameter(Mandatory)][string]$Name, [string]$InfPath)
    if (-not "$(Get-Content -Raw -LiteralPath $InfPath)".Contains($Name)) { return Write-Error "$InfPath does not hold the driver $Name" }
    $s = Read-State
    $s.Drivers[$Name] = @{ Name = $Name; InfPath = $InfPath }
    Save-State $s
}

function Add-PrinterPort
{
    param([Parameter(Mandatory)][string]$Name, [string]$PrinterHostAddress, [int]$PortNumber = 9100, [int]$SNMP, [string]$SNMPCommunity)
    $s = Read-State
    if ($s.Ports.Contains($Name)) { return Write-Error "The port already exists: $Name" }
    $s.Ports[$Name] = @{ Name = $Name; PrinterHostAddress = $PrinterHostAddress; PortNumber = $PortNumber; SNMPEnabled = $SNMP -gt 0; SNMPCommunity = $SNMPCommunity }
    Save-State $s
}

function Add-Printer
{
    param([Parameter(Mandatory)][string]$Name, [string]$DriverName, [string]$PortName, [string]$Comment, [string]$Location, [switch]$Shared, [string]$ShareName)
    $s = Read-State
    if ($s.Printers.Contains($Name)) { return Write-Error "The printer name is already in use: $Name" }
    if ((Test-Entry $s.Drivers $DriverName 'driver') -and (Test-Entry $s.Ports $PortName 'port'))
    {
        $s.Printers[$Name] = @{ Name = $Name; DriverName = $DriverName; PortName = $PortName; Comment = $Comment; Location = $Location; Shared = $Shared.IsPresent; ShareName = $ShareName }
        $s.Properties[$Name] = @{}
        Save-State $s
    }
}

function Get-Printer { (Read-State).Printers.Values | ForEach-Object { [pscustomobject]$_ } }

function Get-PrinterPort { (Read-State).Ports.Values | ForEach-Object { [pscustomobject]$_ } }

function Set-Printer
{
    param([Parameter(Mandatory)][string]$Name, [string]$DriverName)
    $s = Read-State
    if ((Test-Entry $s.Printers $Name 'printer') -and (Test-Entry $s.Drivers $DriverName 'driver')) { $s.Printers[$Name].DriverName = $DriverName; Save-State $s }
}

function Remove-Entry($Table, $Name, $What)
{
    $s = Read-State
    if (Test-Entry $s[$Table] $Name $What) { $s[$Table].Remove($Name); Save-State $s }
}

function Remove-Printer { param([Parameter(Mandatory)][string]$Name) Remove-Entry Printers $Name 'printer' }

function Remove-PrinterPort { param([Parameter(Mandatory)][string]$Name) Remove-Entry Ports $Name 'port' }

function Remove-PrinterDriver { param([Parameter(Mandatory)][string]$Name) Remove-Entry Drivers $Name 'driver' }

function Set-PrinterProperty
{
    param([Parameter(Mandatory)][string]$PrinterName, [string]$PropertyName, [string]$Value)
    $s = Read-State
    if (Test-Entry $s.Printers $PrinterName 'printer') { $s.Properties[$PrinterName][$PropertyName] = $Value; Save-State $s }
}

function Get-PrinterProperty
{
    param([Parameter(Mandatory)][string]$PrinterName, [string]$PropertyName)
    $s = Read-State
    if ((Test-Entry $s.Printers $PrinterName 'printer') -and (Test-Entry $s.Properties[$PrinterName] $PropertyName 'property'))
    {
        [pscustomobject]@{ PropertyName = $PropertyName; Value = $s.Properties[$PrinterName][$PropertyName] }
    }
}

Export-ModuleMember -Function *-Printer*
