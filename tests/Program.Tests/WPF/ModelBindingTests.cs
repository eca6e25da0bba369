using System;
using System.ComponentModel;
using MelnoTec.Common.WPF;
using Xunit;

namespace Program.Tests.WPF
{
    public class ModelBindingTests
    {
        private class Model : INotifyPropertyChanged
        {
            private string m_name;
            private int m_count;

            public event PropertyChangedEventHandler PropertyChanged;

            public string Name
            {
                get => m_name;
                set { m_name = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Name))); }
            }

            public int Count
            {
                get => m_count;
                set { m_count = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Count))); }
            }
        }

        // ModelBinding names System.Windows.Data.IValueConverter (PresentationFramework) in its
        // members; Mono has no PresentationFramework, so the binding cannot be loaded here.
        [Fact(Skip = "needs PresentationFramework (IValueConverter), which Mono lacks")]
        public void BoundPropertiesFollowEachOtherUntilUnbound()
        {
            var source = new Model { Name = "source" };
            var destination = new Model { Name = "destination" };

            source.BindProperty(nameof(Model.Name), destination);
            Assert.Equal("source", destination.Name);

            destination.Name = "changed there";
            Assert.Equal("changed there", source.Name);
            source.Name = "changed here";
            Assert.Equal("changed here", destination.Name);

            // Found again with the models in the other order.
            ModelBinding.UnbindProperty(destination, nameof(Model.Name), source);
            source.Name = "after unbind";
            Assert.Equal("changed here", destination.Name);
        }
    }
}
