# Stand-in for the ActiveDirectory module, since there is no domain controller here.
# Its directory is the JSON file named by $env:AD_DIRECTORY: an object keyed by distinguished name,
# each entry holding its objectClass and the attributes set so far.

function Set-ADEntry($Identity, $Name, $Value, $Class)
{
    $directory = Get-Content -Raw $env:AD_DIRECTORY | ConvertFrom-Json -AsHashtable
    $entry = $directory[$Identity]
    if ($null -eq $entry -or ($Class -and $entry.objectClass -ne $Class))
    {
        Write-Error "Cannot find an object with identity: '$Identity'"
        return
    }
    $entry[$Name] = $Value
    ConvertTo-Json $directory | Set-Content $env:AD_DIRECTORY
}

function Set-ADObject
{
    param([string]$Identity, [bool]$ProtectedFromAccidentalDeletion)
    Set-ADEntry $Identity ProtectedFromAccidentalDeletion $ProtectedFromAccidentalDeletion
}

function Set-ADUser
{
    param([string]$Identity, [bool]$CannotChangePassword)
    Set-ADEntry $Identity CannotChangePassword $CannotChangePassword user
}

Export-ModuleMember -Function Set-ADObject, Set-ADUser
