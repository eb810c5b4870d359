/*
 * Abstracts an object store addressed by bucket and object name. The upload result pairs a success
 * flag with either the server response or a status-and-content error text.
 */
namespace Evrerel.Services.CloudFile
{
    public interface ICloudFilleService
    {
        Task<IEnumerable<string>> ListBucketsAsync();

        Task CreateBucketAsync(string bucketName);

        Task<string> GetPresignedUrlAsync(string bucketName, string objectName, int expiryInSeconds = 3600);

        Task<(bool, string)> UploadObjectAsync(string bucketName, string objectName, Stream data, long objectSize, string contentType);

        Task<byte[]> GetObjectAsync(string bucketName, string objectName);

        Task RemoveObjectAsync(string bucketName, string objectName);

        Task GetObjectWithCallbackAsync(string bucketName, string objectName, Action<Stream> callback);


    }
}
