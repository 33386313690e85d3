// Written for this project in place of the missing Add-in Express registration mode (renamed ObroVik).
namespace ObroVik.Deployment {
	public enum ADXRegistrationMode {
		Install,
		Uninstall
	}
}
