using Xunit;

namespace Eco.Tests.ViewModel
{
    /// <summary>
    /// The view models talk through MvvmLight's global Messenger.Default, and the assay rules read the
    /// static Study.MaxBaselineEnd that opening a study sets, so their tests run one at a time and apart
    /// from the other tests.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class ViewModelCollection
    {
        public const string Name = "ViewModel";
    }
}
