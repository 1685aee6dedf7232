namespace SyleVan
{
    /*
     * Файл игры из files.json в CDN
     */
    public record GameFileData(string path, string md5);
}
