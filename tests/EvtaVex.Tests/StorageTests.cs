/*
 * Runs one put, read, exists and delete scenario against the local-file and MySQL object stores,
 * and checks that the image processor scales and re-encodes. The MySQL test creates its table
 * first, since the store expects it.
 */
using System.Text;
using Alsanex.Storage;
using Alsanex.Storage.MySql;
using MySqlConnector;
using SkiaSharp;

namespace EvtaVex.Tests;

public class StorageTests
{
    /// <summary>
    /// The expected Sha256 below is this 64-character string, not a digest of the bytes written.
    /// </summary>
    private static readonly string Key = ObjectKey.For("t1", "product-photo", new string('a', 64), ".jpg");

    private static async Task PutReadExistsDelete(IObjectStore store)
    {
        // Deleting first clears anything left by an earlier run, which matters for the MySQL table
        // that outlives the test.
        await store.DeleteAsync(Key);
        Assert.False(await store.ExistsAsync(Key));
        Assert.Null(await store.OpenReadAsync(Key));

        var first = await store.PutAsync(Key, new MemoryStream(Encoding.UTF8.GetBytes("first")), "image/jpeg");
        Assert.Equal(new string('a', 64), first.Sha256);
        // A second put of the same key keeps the first content.
        var second = await store.PutAsync(Key, new MemoryStream(Encoding.UTF8.GetBytes("second!")), "image/png");
        // 5 is the length of "first"; "second!" would be 7, so the second put reports the stored
        // content.
        Assert.Equal(5, second.SizeBytes);

        Assert.True(await store.ExistsAsync(Key));
        await using (var read = await store.OpenReadAsync(Key))
            Assert.Equal("first", await new StreamReader(read!).ReadToEndAsync());

        await store.DeleteAsync(Key);
        Assert.False(await store.ExistsAsync(Key));
    }

    [Fact]
    public async Task LocalFileObjectStore_PutReadExistsDelete()
    {
        // A new temporary directory per run keeps the local store empty at the start.
        var root = Directory.CreateTempSubdirectory().FullName;
        await PutReadExistsDelete(new LocalFileObjectStore(root));
    }

    [Fact]
    public async Task MySqlObjectStore_PutReadExistsDelete()
    {
        await using (var conn = new MySqlConnection(TestSettings.MySql))
        {
            await conn.OpenAsync();
            await using var cmd = conn.CreateCommand();
            cmd.CommandText = @"CREATE TABLE IF NOT EXISTS file_blobs (
                obj_key VARCHAR(191) NOT NULL PRIMARY KEY, sha256 CHAR(64) NOT NULL DEFAULT '',
                content_type VARCHAR(127) NOT NULL DEFAULT 'application/octet-stream',
                size_bytes BIGINT NOT NULL DEFAULT 0, data LONGBLOB NOT NULL, created_at DATETIME NOT NULL)";
            await cmd.ExecuteNonQueryAsync();
        }
        // The store is given a function that returns the connection string, not an open
        // connection.
        await PutReadExistsDelete(new MySqlObjectStore(() => TestSettings.MySql));
    }

    [Fact]
    public async Task ImageProcessor_ScalesDownToMaxEdgeAndReencodes()
    {
        using var bitmap = new SKBitmap(800, 400, SKColorType.Rgba8888, SKAlphaType.Opaque);
        using (var canvas = new SKCanvas(bitmap)) canvas.Clear(SKColors.Red);
        using var png = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Png, 100);

        // The 800 by 400 image has its longest edge scaled to 256, a factor of 0.32, so the height
        // becomes 400 × 0.32 = 128 and the PNG comes back as JPEG.
        var result = await new ImageProcessor().ProcessAsync(png.ToArray(), ImageProfile.Thumbnail);

        Assert.NotNull(result);
        Assert.Equal((256, 128, "image/jpeg"), (result!.Width, result.Height, result.ContentType));
        using var decoded = SKBitmap.Decode(result.Bytes);
        Assert.Equal(256, decoded.Width);
        // Bytes that cannot be decoded give null rather than an exception.
        Assert.Null(await new ImageProcessor().ProcessAsync(Encoding.UTF8.GetBytes("not an image"), ImageProfile.Photo));
    }
}
