/*
 * Enumerates four setup actions: install, repair, update, and replacing a newer version.
 */
namespace EasyBookkeeperSetup;

internal enum InstallAction
{
    Install,
    Repair,
    Update,
    ReplaceNewerVersion,
}
