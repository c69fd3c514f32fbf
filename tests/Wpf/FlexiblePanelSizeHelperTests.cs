namespace Tests.Wpf
{
    using System.Windows;
    using PELBEVAN.Wpf;
    using Xunit;

    public class FlexiblePanelSizeHelperTests
    {
        [Fact]
        public void ItemSizeFollowsNewItemsCount()
        {
            // Items are 1.5 wide per 1 high; the container is 3 wide per 1 high.
            using (var helper = new FlexiblePanelSizeHelper(1.5) { SizeOfContainer = new Size(900, 300) })
            {
                helper.ItemsCount = 1;
                helper.ItemsCount = 4;

                // 4 items: 3 columns (grid ratio 2.25) is closest to 3, giving 2 rows that limit the height.
                Assert.Equal(3, helper.NumberOfColumns);
                Assert.Equal(new Size(223, 149), helper.SizeOfItem);
            }
        }

        [Fact]
        public void ContainerResizeRechoosesColumnsAndFitsWidth()
        {
            using (var helper = new FlexiblePanelSizeHelper(1.5) { SizeOfContainer = new Size(900, 300), ItemsCount = 4 })
            {
                helper.SizeOfContainer = new Size(900, 900);

                // A square container picks 2 columns (grid ratio 1.5), which is wider than the container.
                Assert.Equal(2, helper.NumberOfColumns);
                Assert.Equal(new Size(449, 299), helper.SizeOfItem);
            }
        }
    }
}
