/*
 * Drives the cloud file service from the command line, configured from three CLOUDFILE_*
 * environment variables. It creates the bucket named by the first argument and prints all bucket
 * names. Then, for each further path, it uploads the file under its bare name, reads it back whole
 * and through a callback, prints a presigned link and removes the object.
 */
using Evrerel.Services.CloudFile;
using Microsoft.Extensions.DependencyInjection;

// Usage: dotnet run --project example -- BUCKET FILE...
var service = new ServiceCollection()
    .AddLogging()
    .AddCloudFileService(o =>
    {
        o.Endpoint = Environment.GetEnvironmentVariable("CLOUDFILE_ENDPOINT");
        o.AccessKey = Environment.GetEnvironmentVariable("CLOUDFILE_ACCESSKEY");
        o.SecretKey = Environment.GetEnvironmentVariable("CLOUDFILE_SECRETKEY");
    })
    .BuildServiceProvider()
    .GetRequiredService<ICloudFilleService>();

// With no arguments, args[0] throws IndexOutOfRangeException.
var bucket = args[0];
await service.CreateBucketAsync(bucket);
Console.WriteLine($"buckets: {string.Join(", ", await service.ListBucketsAsync())}");

foreach (var path in args.Skip(1))
{
    var name = Path.GetFileName(path);
    using (var file = File.OpenRead(path))
    {
        var (ok, content) = await service.UploadObjectAsync(bucket, name, file, file.Length, "application/octet-stream");
        Console.WriteLine($"{name}: uploaded {ok} {content}");
    }

    Console.WriteLine($"{name}: read {(await service.GetObjectAsync(bucket, name)).Length} bytes");
    await service.GetObjectWithCallbackAsync(bucket, name, s => Console.WriteLine($"{name}: text {new StreamReader(s).ReadToEnd()}"));
    Console.WriteLine($"{name}: link {await service.GetPresignedUrlAsync(bucket, name)}");
    await service.RemoveObjectAsync(bucket, name);
    Console.WriteLine($"{name}: removed");
}
