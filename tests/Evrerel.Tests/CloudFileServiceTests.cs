/*
 * Integration tests that build the cloud file service through the same registration as the example
 * and run it against a live server named by the CLOUDFILE_* variables. Each test uses its own
 * bucket name and uploads text through UploadAsync. The tests check listing order, byte-exact
 * read-back, callback delivery, credential-free presigned access and removal. They also check the
 * exception types and messages for empty names and for missing buckets or objects.
 */
using System.Text;
using Evrerel.Services.CloudFile;
using Microsoft.Extensions.DependencyInjection;
using Minio.Exceptions;
using Xunit;

namespace Evrerel.Tests
{
    /// <summary>
    /// Runs against the server that stubs/s3rver.sh starts and names in the CLOUDFILE_* variables.
    /// </summary>
    public class CloudFileServiceTests
    {
        /// <summary>
        /// xUnit constructs the class once per test, so every test gets its own container and
        /// service instance.
        /// </summary>
        private readonly ICloudFilleService service = new ServiceCollection()
            .AddLogging()
            .AddCloudFileService(o =>
            {
                o.Endpoint = Environment.GetEnvironmentVariable("CLOUDFILE_ENDPOINT");
                o.AccessKey = Environment.GetEnvironmentVariable("CLOUDFILE_ACCESSKEY");
                o.SecretKey = Environment.GetEnvironmentVariable("CLOUDFILE_SECRETKEY");
            })
            .BuildServiceProvider()
            .GetRequiredService<ICloudFilleService>();

        /// <summary>
        /// Passes the UTF-8 byte count as the size, not the character count: "第一个" is 3 characters
        /// but 9 bytes. Only the success flag is checked; the second tuple element is discarded.
        /// </summary>
        private async Task UploadAsync(string bucket, string objectName, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            var (ok, _) = await service.UploadObjectAsync(bucket, objectName, new MemoryStream(bytes), bytes.Length, "text/plain");
            Assert.True(ok);
        }

        [Fact]
        public async Task ListBuckets_GivesCreatedBucketsInNameOrder()
        {
            await service.CreateBucketAsync("list-z");
            await service.CreateBucketAsync("list-a");

            // The prefix filter drops buckets made by other tests; list-z is created first, so the
            // expected order shows the listing is sorted by name.
            var names = (await service.ListBucketsAsync()).Where(n => n.StartsWith("list-"));

            Assert.Equal(new[] { "list-a", "list-z" }, names);
        }

        [Fact]
        public async Task UploadedObjects_AreReadBackWhole()
        {
            await service.CreateBucketAsync("upload");
            await UploadAsync("upload", "one.txt", "第一个");
            // A key containing a slash must round-trip like a flat one.
            await UploadAsync("upload", "dir/two.txt", "second");

            Assert.Equal("第一个", Encoding.UTF8.GetString(await service.GetObjectAsync("upload", "one.txt")));
            Assert.Equal("second", Encoding.UTF8.GetString(await service.GetObjectAsync("upload", "dir/two.txt")));
        }

        [Fact]
        public async Task GetObjectWithCallback_HandsTheContentToTheCallback()
        {
            await service.CreateBucketAsync("callback");
            await UploadAsync("callback", "a.txt", "streamed");

            string text = null;
            // The assertion reads text after the await, so the callback must have run before the
            // task completes.
            await service.GetObjectWithCallbackAsync("callback", "a.txt", s => text = new StreamReader(s).ReadToEnd());

            Assert.Equal("streamed", text);
        }

        [Fact]
        public async Task PresignedUrl_ReadsTheObjectWithoutCredentials()
        {
            await service.CreateBucketAsync("presign");
            await UploadAsync("presign", "a.txt", "shared");

            var url = await service.GetPresignedUrlAsync("presign", "a.txt", 60);

            // The 60-second expiry surfaces as the X-Amz-Expires value, and a bare HttpClient
            // fetches the content.
            Assert.Contains("X-Amz-Expires=60", url);
            Assert.Contains("X-Amz-Signature=", url);
            Assert.Equal("shared", await new HttpClient().GetStringAsync(url));
        }

        [Fact]
        public async Task RemovedObject_IsMissing()
        {
            await service.CreateBucketAsync("remove");
            await UploadAsync("remove", "a.txt", "gone");

            await service.RemoveObjectAsync("remove", "a.txt");

            // Assert.ThrowsAsync<Exception> matches the exact type, so the service raises a plain
            // Exception whose message names bucket/object.
            var e = await Assert.ThrowsAsync<Exception>(() => service.GetObjectAsync("remove", "a.txt"));
            Assert.Equal("对象不存在: remove/a.txt", e.Message);
        }

        [Fact]
        public async Task ErrorPaths()
        {
            await Assert.ThrowsAsync<ArgumentNullException>(() => service.CreateBucketAsync(""));
            await Assert.ThrowsAsync<ArgumentNullException>(() => service.UploadObjectAsync("", "a.txt", new MemoryStream(), 0, "text/plain"));
            // Bucket errors does not exist yet, so the empty-name check must run before any bucket
            // lookup.
            await Assert.ThrowsAsync<ArgumentNullException>(() => service.UploadObjectAsync("errors", "", new MemoryStream(), 0, "text/plain"));

            await service.CreateBucketAsync("errors");
            var missingObject = await Assert.ThrowsAsync<Exception>(() => service.GetObjectAsync("errors", "none.txt"));
            Assert.Equal("对象不存在: errors/none.txt", missingObject.Message);

            var missingBucket = await Assert.ThrowsAsync<Exception>(() => service.GetObjectAsync("no-such-bucket", "a.txt"));
            Assert.Equal("Bucket不存在: no-such-bucket", missingBucket.Message);

            // RemoveObjectAsync instead lets Minio's BucketNotFoundException through.
            await Assert.ThrowsAsync<BucketNotFoundException>(() => service.RemoveObjectAsync("no-such-bucket", "a.txt"));
        }
    }
}
