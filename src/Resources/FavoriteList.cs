/*
 * Builds the fixed catalogue of favourite toolbar tools and marks the ones the user has chosen.
 * Each FavoriteItem pairs a group and a tool type with two image paths under the main-tool
 * resource folder and a tooltip looked up by resource key. FavoriteList is one shared instance
 * held in a static field; its constructor fills an ObservableCollection with 26 items in a fixed
 * order (manipulation, process, annotation, measurement) and then calls Load. Load clears the
 * selection and check flags of every item and sets IsSelected on each item whose type appears in
 * CommonConfig's SelectedFavoriteList, so calling it again reapplies the configuration.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Ray.Aproject.ConfigModule;
using Ray.Aproject.LogModule;

namespace Ray.Aproject.SmartDent.Resources
{
    /// <summary>
    /// 즐겨찾기 툴 항목 클래스
    /// </summary>
    public class FavoriteItem
    {
        /// <summary>
        /// 즐겨찾기 툴 그룹
        /// </summary>
        public FavoriteGroup Group { get; set; }
        /// <summary>
        /// 즐겨찾기 툴 타입
        /// </summary>
        public FavoriteType Type { get; set; }
        /// <summary>
        /// Check 되었을 때의 이미지
        /// </summary>
        public string CheckedImagePath { get; set; }
        /// <summary>
        /// Check 되지 않았을 때의 이미지
        /// </summary>
        public string UncheckedImagePath { get; set; }
        /// <summary>    
        /// 체크 여부
        /// </summary>
        public Boolean IsChecked { get; set; }
        /// <summary>    
        /// 선택 여부
        /// </summary>
        public Boolean IsSelected { get; set; }
        /// <summary>
        /// Tooltip
        /// </summary>
        public String ToolTip { get; set; }

        /// <summary>
        /// The image arguments are appended to a fixed resource prefix, so they must begin with a
        /// slash; for example "/control/pan_nor.png" becomes
        /// "/ResourceModule;component/ViewerResource/Main/mainTool/control/pan_nor.png". The
        /// tooltip argument is a resource key, not display text.
        /// </summary>
        public FavoriteItem(FavoriteGroup group, FavoriteType type, String checkedImagePath, String uncheckedImagePath, String tooltip, Boolean isSelected = false, Boolean isChecked = false)
        {
            this.Group = group;
            this.Type = type;
            CheckedImagePath = "/ResourceModule;component/ViewerResource/Main/mainTool" + checkedImagePath;
            UncheckedImagePath = "/ResourceModule;component/ViewerResource/Main/mainTool" + uncheckedImagePath;
            // The text is resolved once and stored, so items already built keep the text found at
            // construction.
            this.ToolTip = ResourceModule.StringResource.Handle.FindResource(tooltip);
            // Both flags default to false here and are overwritten by Load afterwards.
            this.IsSelected = isSelected;
            this.IsChecked = isChecked;
        }
    }

    /// <summary>
    /// Reached through Handle; the protected constructor stops other classes from creating their
    /// own list but still lets subclasses do so.
    /// </summary>
    public class FavoriteList
    {
        /// <summary>
        /// 즐겨찾기 툴 목록을 담고 있는 Collection
        /// </summary>
        private ObservableCollection<FavoriteItem> _favoriteCollection;

        /// <summary>
        /// 즐겨찾기 툴 목록
        /// </summary>
        public ObservableCollection<FavoriteItem> FavoriteCollection
        {
            // Returns the live collection itself; adding or removing items raises collection
            // change notifications, but flag changes made by Load do not, because FavoriteItem
            // raises no property change events.
            get { return _favoriteCollection; }
        }

        protected static readonly FavoriteList _handle = new FavoriteList();

        public static FavoriteList Handle
        {
            get { return _handle; }
        }
        
        #region CONSTRUCTOR
        /// <summary>
        /// 기본 생성자
        /// </summary>
        protected FavoriteList()
        {
            // If building any item throws, for example in the tooltip lookup, the exception is
            // logged, the collection keeps only the items added before it, and Load is not called.
            try
            {
                //Collection 초기화
                _favoriteCollection = new ObservableCollection<FavoriteItem>();
                //Manipulation 그룹
                _favoriteCollection.Add(new FavoriteItem(FavoriteGroup.Manipulation, FavoriteType.Panning, "/control/pan_nor.png", "/control/pan_sel.png", "ToolTip_Panning"));
                _favoriteCollection.Add(new FavoriteItem(FavoriteGroup.Manipulation, FavoriteType.Zooming, "/control/zoom_nor.png", "/control/zoom_sel.png", "ToolTip_Zooming"));
                _favoriteCollection.Add(new FavoriteItem(FavoriteGroup.Manipulation, FavoriteType.Rotating, "/control/rotate_nor.png", "/control/rotate_sel.png", "ToolTip_Rotating"));
                _favoriteCollection.Add(new FavoriteItem(FavoriteGroup.Manipulation, FavoriteType.Magnify, "/control/magnify_nor.png", "/control/magnify_sel.png", "ToolTip_Magnify"));
                _favoriteCollection.Add(new FavoriteItem(FavoriteGroup.Manipulation, FavoriteType.VerticalFlip, "/control/verFlip_nor.png", "/control/verFlip_sel.png", "ToolTip_VerticalFlip"));
                _favoriteCollection.Add(new FavoriteItem(FavoriteGroup.Manipulation, FavoriteType.HorizontalFlip, "/control/horFlip_nor.png", "/control/horFlip_sel.png", "ToolTip_HorizontalFlip"));
                _favoriteCollection.Add(new FavoriteItem(FavoriteGroup.Manipulation, FavoriteType.VerticalFiton, "/control/verFiton_nor.png", "/control/verFiton_sel.png", "ToolTip_VerticalFiton"));
                _favoriteCollection.Add(new FavoriteItem(FavoriteGroup.Manipulation, FavoriteType.HorizontalFiton, "/control/horFiton_nor.png", "/control/horFiton_sel.png", "ToolTip_HorizontalFiton"));
                //Process 그룹
                _favoriteCollection.Add(new FavoriteItem(FavoriteGroup.Process, FavoriteType.ColorMapping, "/process/color_nor.png", "/process/color_sel.png", "ToolTip_ColorMapping"));
                _favoriteCollection.Add(new FavoriteItem(FavoriteGroup.Process, FavoriteType.Windowing, "/process/window_nor.png", "/process/window_sel.png", "ToolTip_Windowing"));
                _favoriteCollection.Add(new FavoriteItem(FavoriteGroup.Process, FavoriteType.PixelInvert, "/process/invert_nor.png", "/process/invert_sel.png", "ToolTip_Invert"));
                _favoriteCollection.Add(new FavoriteItem(FavoriteGroup.Process, FavoriteType.Median, "/process/median_nor.png", "/process/median_sel.png", "ToolTip_Blurring"));
                _favoriteCollection.Add(new FavoriteItem(FavoriteGroup.Process, FavoriteType.Sharpen, "/process/sharpen_nor.png", "/process/sharpen_sel.png", "ToolTip_Sharpening"));
                // Preset belongs to the Process group even though its images come from the control
                // folder.
                _favoriteCollection.Add(new FavoriteItem(FavoriteGroup.Process, FavoriteType.Preset, "/control/initialize_nor.png", "/control/initialize_sel.png", "ToolTip_Initialization"));
                //Annotation 그룹
                _favoriteCollection.Add(new FavoriteItem(FavoriteGroup.Annotation, FavoriteType.Arrow, "/annotation/arrow_nor.png", "/annotation/arrow_sel.png", "ToolTip_Arrow"));
                _favoriteCollection.Add(new FavoriteItem(FavoriteGroup.Annotation, FavoriteType.Line, "/annotation/line_nor.png", "/annotation/line_sel.png", "ToolTip_Line"));
                _favoriteCollection.Add(new FavoriteItem(FavoriteGroup.Annotation, FavoriteType.PolyLine, "/annotation/polyLine_nor.png", "/annotation/polyLine_sel.png", "ToolTip_PolyLine"));
                _favoriteCollection.Add(new FavoriteItem(FavoriteGroup.Annotation, FavoriteType.FreeLine, "/annotation/freeLine_nor.png", "/annotation/freeLine_sel.png", "ToolTip_FreeLine"));
                _favoriteCollection.Add(new FavoriteItem(FavoriteGroup.Annotation, FavoriteType.Text, "/annotation/text_nor.png", "/annotation/text_sel.png", "ToolTip_Text"));
                //Measurement 그룹
                _favoriteCollection.Add(new FavoriteItem(FavoriteGroup.Measurement, FavoriteType.Angle, "/measure/angle_nor.png", "/measure/angle_sel.png", "ToolTip_Angle"));
                _favoriteCollection.Add(new FavoriteItem(FavoriteGroup.Measurement, FavoriteType.Length, "/measure/length_nor.png", "/measure/length_sel.png", "ToolTip_Length"));
                _favoriteCollection.Add(new FavoriteItem(FavoriteGroup.Measurement, FavoriteType.MultiLength, "/measure/polylength_nor.png", "/measure/polylength_sel.png", "ToolTip_MultiLength"));
                _favoriteCollection.Add(new FavoriteItem(FavoriteGroup.Measurement, FavoriteType.Implant, "/measure/implant_nor.png", "/measure/implant_sel.png", "ToolTip_Implant"));
                _favoriteCollection.Add(new FavoriteItem(FavoriteGroup.Measurement, FavoriteType.CobbsAngle, "/measure/cob_nor.png", "/measure/cob_sel.png", "ToolTip_CobbsAngle"));
                // Delete and DeleteAll belong to the Measurement group but use images from the
                // annotation folder.
                _favoriteCollection.Add(new FavoriteItem(FavoriteGroup.Measurement, FavoriteType.Delete, "/annotation/delete_nor.png", "/annotation/delete_sel.png", "ToolTip_Delete"));
                _favoriteCollection.Add(new FavoriteItem(FavoriteGroup.Measurement, FavoriteType.DeleteAll, "/annotation/deleteAll_nor.png", "/annotation/deleteAll_sel.png", "ToolTip_Delete_All"));

                // The saved selection is applied only after the full catalogue exists; calling
                // Load any earlier would leave later items unmarked.
                Load();
            }
            catch (Exception e)
            {
                LogWriter.WriteException(e);
            }
        }
        #endregion

        /// <summary>
        /// Resetting every flag first means that types removed from the configuration become
        /// unselected when Load runs again. IsChecked is only ever cleared here, never set.
        /// </summary>
        public void Load()
        {
            try
            {
                foreach (FavoriteItem item in _favoriteCollection)
                {
                    item.IsSelected = false;
                    item.IsChecked = false;
                }

                // Every item matching a configured type is marked; a type listed twice just sets
                // the flag again, and a type with no matching item changes nothing. For example, a
                // list holding Panning and Text selects those two items and leaves the other 24
                // cleared.
                foreach (FavoriteType type in CommonConfig.Handle.SelectedFavoriteList)
                {
                    foreach (FavoriteItem item in _favoriteCollection.Where(d => d.Type == type))
                    {
                        item.IsSelected = true;
                    }
                }
            }
            catch (Exception e)
            {
                // If reading the configuration throws, for example because the list is null, the
                // exception is logged and the items stay with the flags already cleared.
                LogWriter.WriteException(e);
            }
        }
    }
}
