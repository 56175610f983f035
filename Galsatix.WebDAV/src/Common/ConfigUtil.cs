/*
 * Holds only a private configuration-section name constant and no methods.
 */
namespace Galsatix.WebDAV.Common
{
	internal class ConfigUtil
	{
		private const string EDVDAV_CONFIG_SECTION = "EdvDavConfiguration";
	}
}
