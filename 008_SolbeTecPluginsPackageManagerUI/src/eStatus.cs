/*
 * Lists the update states a package can be in.
 */
using SolbeTec.Plugins.PackageManager;

namespace SolbeTec.Plugins.PackageManagerUI;


internal enum eStatus
{
	Idle,
	UpdateQueued,
	Updating,
	UpdateSuccess,
	UpdateFailed,
}
