/*
 * Implements the cloud file contract over an injected MinIO client, turning each call into a
 * fluent argument object and forwarding it. Downloads either buffer the whole object into memory
 * or hand the response stream to a caller's callback. The buffered download and removal log
 * missing buckets or objects as warnings and rethrow them as plain exceptions. Upload reports a
 * non-OK response through its returned tuple rather than by throwing.
 */
using Microsoft.Extensions.Logging;
using Minio;
using Minio.DataModel.Args;
using Minio.Exceptions;
using System.Net;

namespace Evrerel.Services.CloudFile
{
    public class MinIOFileService : ICloudFilleService
    {
        private readonly ILogger _logger;

        private readonly IMinioClient minioClient;


        /// <summary>
        /// Both dependencies come from the container, where AddCloudFileService registers the
        /// client and this class.
        /// </summary>
        public MinIOFileService(IMinioClient minioClient, ILogger<MinIOFileService> logger)
        {
            _logger = logger;
            this.minioClient = minioClient;
        }

        /// <summary>
        /// The task comes straight from the client without awaiting, so any MinIO error surfaces
        /// only when the caller awaits it.
        /// </summary>
        public Task CreateBucketAsync(string bucketName)
        {
            if (string.IsNullOrEmpty(bucketName))
            {
                // Thrown for an empty name as well as a null one; any other bucket naming rules
                // are left to MinIO.
                throw new ArgumentNullException(nameof(bucketName));
            }

            var args = new MakeBucketArgs()
                       .WithBucket(bucketName);
            return minioClient.MakeBucketAsync(args);
        }


        /// <summary>
        /// 获取文件流
        /// </summary>
        /// <param name="bucketName"></param>
        /// <param name="objectName"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public async Task<byte[]> GetObjectAsync(string bucketName, string objectName)
        {
            try
            {
                // The stream is disposed when the method exits; ToArray copies the bytes out
                // first, so the returned array outlives it.
                using var memoryStream = new MemoryStream();

                var args = new GetObjectArgs()
                           .WithBucket(bucketName)
                           .WithObject(objectName)
                           .WithCallbackStream((stream) =>
                           {
                               // The callback copies synchronously, so by the time the await
                               // completes the buffer holds the whole object.
                               stream.CopyTo(memoryStream);
                           });
                await minioClient.GetObjectAsync(args);

                // For example, a 5 KB object yields a 5,120-byte array, and an empty object yields
                // an empty array.
                return memoryStream.ToArray();
            }
            catch (BucketNotFoundException)
            {
                // Logged at warning level, then replaced by a general Exception that carries only
                // the bucket name, so callers cannot catch BucketNotFoundException from this
                // method.
                _logger.LogWarning("Bucket不存在: {Bucket}", bucketName);
                throw new Exception($"Bucket不存在: {bucketName}");
            }
            catch (ObjectNotFoundException)
            {
                // Same translation as for a missing bucket, with the message naming both bucket
                // and object.
                _logger.LogWarning("对象不存在: {Bucket}/{Object}", bucketName, objectName);
                throw new Exception($"对象不存在: {bucketName}/{objectName}");
            }
        }


        /// <summary>
        /// 获取文件流
        /// </summary>
        /// <param name="bucketName">存存储桶名称</param>
        /// <param name="objectName">对象名称</param>
        /// <param name="callback">回调方法</param>
        /// <returns></returns>
        public Task GetObjectWithCallbackAsync(string bucketName, string objectName, Action<Stream> callback)
        {
            // Nothing is caught here, so client exceptions reach the caller unchanged. The
            // callback receives the response stream directly, so it should read everything it
            // needs inside the callback.
            var args = new GetObjectArgs()
                       .WithBucket(bucketName)
                       .WithObject(objectName)
                       .WithCallbackStream(callback);
            return minioClient.GetObjectAsync(args);
        }

        /// <summary>
        /// 获取预览文件路径
        /// </summary>
        /// <param name="bucketName"></param>
        /// <param name="objectName"></param>
        /// <param name="expiryInSeconds"></param>
        /// <returns></returns>
        public Task<string> GetPresignedUrlAsync(string bucketName, string objectName, int expiryInSeconds = 3600)
        {
            // With the default expiryInSeconds of 3600, the link stays valid for one hour from
            // signing.
            var presignedObjectArgs = new PresignedGetObjectArgs()
                                      .WithBucket(bucketName)
                                      .WithObject(objectName)
                                      .WithExpiry(expiryInSeconds);

            return minioClient.PresignedGetObjectAsync(presignedObjectArgs);
        }

        /// <summary>
        /// 获取桶列表
        /// </summary>
        /// <returns></returns>
        public async Task<IEnumerable<string>> ListBucketsAsync()
        {
            // The continuation may run on any thread, which is fine because nothing after this
            // point needs a context.
            var bucketList = await minioClient.ListBucketsAsync()
                                              .ConfigureAwait(false);
            // Uses default string ordering. The sequence is lazy, so Select and OrderBy run only
            // when the caller enumerates the result.
            return bucketList.Buckets.Select(s => s.Name)
                             .OrderBy(o => o);
        }


        /// <summary>
        /// 删除附件
        /// </summary>
        /// <param name="bucketName"></param>
        /// <param name="objectName"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public async Task RemoveObjectAsync(string bucketName, string objectName)
        {
            var args = new RemoveObjectArgs()
                       .WithBucket(bucketName)
                       .WithObject(objectName);
            // Only ObjectNotFoundException is translated; every other failure propagates as thrown
            // by the client.
            try
            {
                await minioClient.RemoveObjectAsync(args);
            }
            catch (ObjectNotFoundException)
            {
                _logger.LogWarning("对象不存在: {Bucket}/{Object}", bucketName, objectName);
                throw new Exception($"对象不存在: {bucketName}/{objectName}");
            }
        }

        /// <summary>
        /// 上传文件到对象存储
        /// </summary>
        /// <param name="bucketName"></param>
        /// <param name="objectName"> 相对对象存储的目录 包含序名称</param>
        /// <param name="data"> 传入文件流 </param>
        /// <param name="objectSize">传入的文件大小</param>
        /// <param name="contentType">Mime MediaType.Image , MediaTypeNames.Application.Pdf</param>
        /// <returns>是否上传成功，上传后文件存储的路径</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public async Task<(bool, string)> UploadObjectAsync(string bucketName, string objectName, Stream data, long objectSize, string contentType)
        {
            // Empty names are rejected with ArgumentNullException just like null ones; data, size
            // and content type are passed on unchecked.
            if (string.IsNullOrEmpty(bucketName))
            {
                throw new ArgumentNullException(nameof(bucketName));
            }

            if (string.IsNullOrEmpty(objectName))
            {
                throw new ArgumentNullException(nameof(objectName));
            }

            var response = await minioClient.PutObjectAsync(new PutObjectArgs()
                                                                .WithBucket(bucketName)
                                                                .WithStreamData(data)
                                                                .WithObjectSize(objectSize)
                                                                .WithContentType(contentType)
                                                                .WithObject(objectName)
                                                           );

            // Only status 200 counts as success. Any other code is logged with the response body
            // and becomes a false result instead of an exception; for example, a 403 with body "x"
            // yields (false, "Forbidden:x").
            if (response.ResponseStatusCode != HttpStatusCode.OK)
            {
                _logger.LogError("Upload file to {bucket} / {objectName}, response status code: {code}, content: {content}", bucketName, objectName, response.ResponseStatusCode, response.ResponseContent);

                return (false, $"{response.ResponseStatusCode}:{response.ResponseContent}");
            }

            // On success the second item is the response content exactly as the server returned
            // it.
            return (true, response.ResponseContent);

        }
    }
}
