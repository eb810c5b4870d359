/*
 * Connection settings that the registration code hands to the MinIO client builder; SSL defaults
 * off.
 */
namespace Evrerel.Services.CloudFile
{
    public class CloudFileOption
    {
        public string Endpoint { get; set; }

        public string AccessKey { get; set; }

        public string SecretKey { get; set; }

        public bool UseSSL { get; set; } = false;
    }
}
