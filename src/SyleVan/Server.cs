namespace SyleVan
{
    /*
     * Ответ мониторинга сервера
     */
    public record Server(bool online, int numplayers);
}
