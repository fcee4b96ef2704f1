namespace PDA.Manager
{
    /// <summary>
    /// A value source that ArchiveManager logs: it binds itself to each new archive file and
    /// writes one sample every TimeBase seconds.
    /// </summary>
    public interface IChannel
    {
        ChannelWriter CreateChannel(FileCreator fileCreator, float timebase);
        void WriteDataToProcessArchive();
    }
}
