/*
 * Copies a stream into a uniquely named .tmp file in the app cache directory so code needing a
 * file path can use it; disposing deletes that file if it still exists.
 */
namespace JalsaLor.Maui.Services
{
    class FakeLocalFile : IDisposable
    {
        public string FilePath { get; }
        public FakeLocalFile(Stream source)
        {
            FilePath = Path.Combine(FileSystem.Current.CacheDirectory, $"{Guid.NewGuid()}.tmp");
            using FileStream output = new FileStream(FilePath, FileMode.Create);
            source.CopyTo(output);
        }

        public void Dispose()
        {
            if (File.Exists(FilePath))
            {
                File.Delete(FilePath);
            }
        }
    }
}
