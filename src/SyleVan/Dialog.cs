using System.Windows;

namespace SyleVan
{
    /*
     * Диалоговые окна лаунчера: сообщение или вопрос Да/Нет
     */
    static class Dialog
    {
        public static bool? Show(string title, string message, bool question = false)
        {
            MessageBoxResult result = MessageBox.Show(message, title, question ? MessageBoxButton.YesNo : MessageBoxButton.OK);
            return result == MessageBoxResult.Yes;
        }
    }
}
