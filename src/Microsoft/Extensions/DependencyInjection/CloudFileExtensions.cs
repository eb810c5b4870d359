/*
 * Registers the MinIO-backed cloud file service as a singleton and configures the MinIO client
 * from the given options. The delegate overload builds a fresh option object, lets the caller fill
 * it, then calls the object overload.
 */
using Microsoft.Extensions.DependencyInjection;
using Minio;
using Evrerel.Services.CloudFile;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class CloudFileExtensions
    {
        public static IServiceCollection AddCloudFileService(this IServiceCollection services, CloudFileOption option)
        {
            services.AddSingleton<ICloudFilleService, MinIOFileService>();
            // The lambda captures option, so its values are read whenever AddMinio invokes this
            // configuration.
            services.AddMinio(configureClient => configureClient.WithCredentials(option.AccessKey, option.SecretKey)
                                                                .WithEndpoint(option.Endpoint)
                                                                .WithSSL(option.UseSSL)
                                                                .Build());


            return services;
        }

        public static IServiceCollection AddCloudFileService(this IServiceCollection services, Action<CloudFileOption> option)
        {
            var cloudFileOption = new CloudFileOption();
            option(cloudFileOption);
            return services.AddCloudFileService(cloudFileOption);
        }
    }
}
