using System.Resources;

namespace HostClientWindows.Certificados
{
    /// <summary>
    /// The client pair that CanalServicios sends to the token service, from Resources.resx.
    /// </summary>
    internal static class Resources
    {
        private static readonly ResourceManager recursos = new ResourceManager("HostClientWindows.Certificados.Resources", typeof(Resources).Assembly);

        internal static string UserId
        {
            get { return recursos.GetString("UserId"); }
        }

        internal static string Secret
        {
            get { return recursos.GetString("Secret"); }
        }
    }
}
