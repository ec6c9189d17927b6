/*
 * One row of the exported list: source name, archive name and password.
 */
namespace FileBatchRar.Model
{
    public class RarFileInfo
    {
        public string FileName { get; set; }
        public string RarName { get; set; }
        public string Password { get; set; }
    }
}
