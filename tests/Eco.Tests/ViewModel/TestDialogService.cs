using System.Collections.Generic;
using Eco.Common;

namespace Eco.Tests.ViewModel
{
    /// <summary>
    /// A dialog service for tests: records every message and answers a preset response.
    /// </summary>
    internal class TestDialogService : IDialogService
    {
        public readonly List<string> Messages = new List<string>();

        public DialogResponse Response = DialogResponse.Yes;

        public DialogResponse ShowMessage(string message, string caption, DialogButton buttons, DialogImage image)
        {
            Messages.Add(message);
            return Response;
        }

        public void ShowException(string message, DialogImage image)
        {
            Messages.Add(message);
        }
    }
}
