namespace Tvt.Helpcenter.LocalRepository
{
    /// <summary>
    /// When search a folder，Communicate with Carousel
    /// Return the name of file is in search 
    /// </summary>
    /// <param name="folderName"></param>
    public delegate void searchingFolderDelegate(string folderName);
}
