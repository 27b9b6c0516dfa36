using System.Collections.Generic;
using System.Linq;
using Ray.Aproject.ConfigModule;
using Ray.Aproject.SmartDent.Resources;
using Xunit;

namespace RIOView.Tests
{
    /// <summary>
    /// The program's own classes that run without WPF (src/Resources/FavoriteList.cs is linked in).
    /// CommonConfig is one shared instance, so these share a collection with the config tests.
    /// </summary>
    [Collection("CommonConfig")]
    public class ShellTests
    {
        [Fact]
        public void FavoriteListLoadSelectsExactlyTheConfiguredFavourites()
        {
            CommonConfig config = CommonConfig.Handle;
            List<FavoriteType> old = config.SelectedFavoriteList;
            try
            {
                config.SelectedFavoriteList = new List<FavoriteType> { FavoriteType.Panning, FavoriteType.Arrow };
                FavoriteList.Handle.Load();
                FavoriteList.Handle.FavoriteCollection.First(f => f.Type == FavoriteType.Angle).IsChecked = true;

                // A type listed twice selects its one item; types no longer listed are deselected
                // and every check mark is cleared.
                config.SelectedFavoriteList = new List<FavoriteType> { FavoriteType.Length, FavoriteType.VerticalFiton, FavoriteType.Length };
                FavoriteList.Handle.Load();

                Assert.Equal(new List<FavoriteType> { FavoriteType.VerticalFiton, FavoriteType.Length },
                             FavoriteList.Handle.FavoriteCollection.Where(f => f.IsSelected).Select(f => f.Type).ToList());
                Assert.DoesNotContain(FavoriteList.Handle.FavoriteCollection, f => f.IsChecked);
            }
            finally
            {
                config.SelectedFavoriteList = old;
                FavoriteList.Handle.Load();
            }
        }
    }
}
