using Xamarin.Forms;

namespace FieldTech.Bll.Question
{
    /// <summary>
    /// Gives the page that asks a question of the given type.
    /// </summary>
    public interface IQuestionPageSelector
    {
        Page SelectPage(string questionType);
    }
}
