// Stand-in for Rg.Plugins.Popup's PopupNavigation: the stack of open popups, kept in memory, raising each
// popup's Appearing when it is pushed and Disappearing when it is popped.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigation
    {
        readonly List<PopupPage> popupStack = new List<PopupPage>();

        public static PopupNavigation Instance { get; } = new PopupNavigation();

        public IReadOnlyList<PopupPage> PopupStack => popupStack.ToList();

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            popupStack.Add(page);
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task PopAsync(bool animate = true)
        {
            var page = popupStack[popupStack.Count - 1];
            popupStack.RemoveAt(popupStack.Count - 1);
            page.SendDisappearing();
            return Task.CompletedTask;
        }

        public async Task PopAllAsync(bool animate = true)
        {
            while (popupStack.Count > 0)
            {
                await PopAsync(animate);
            }
        }
    }
}
