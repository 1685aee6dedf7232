namespace SyleVan
{
    /*
     * Новость со стены VK
     */
    public record News(string Title, string Content, string Date, string Link, string Image);
}
