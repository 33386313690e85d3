/*
 * Builds absolute paths to image files kept in a resource subfolder beside the assembly that
 * contains ImageHelper. Public static fields hold the folder name and each file name. Every path
 * property joins AssemblyDirectory, resourcedir and one of those names each time it is read, so
 * assigning a field changes every path returned afterwards. Nothing here checks that a file
 * exists, so a missing image still yields a path to where it would be.
 */
using System.IO;
using System.Reflection;
using MIMICShared.Model;

namespace MIMICShared.Images
{
    public class ImageHelper
    {
        /// <summary>
        /// Subfolder that every path property uses, so changing it moves all returned paths at
        /// once.
        /// </summary>
        public static string resourcedir = "Resources";
        public static string editimagename = "AddNew.png";
        public static string deleteimagename = "delete.png";
        public static string configimagename = "gear.png";
        
        public static string refreshname = "refresh.png";
        public static string refreshfoldername = "Refresh_folder.png";
        public static string helpiconName = "Commodity_AddIn_Icons_16_info.png";
        
        public static string closeimgname = "clear.png";
        public static string errorimgname = "error.png";
        public static string folderimgname = "folder.png";

        public static string shortuctfolderimgname = "folder_gear_16.png";
   
        public static string futuresimgname = "FutureRel.gif";
        public static string normalrelimgname = "NormalRel.gif";
        public static string defaultcolimgname = "DefaultCol.gif";
        public static string normalcolimgname = "NormalCol.gif";
        
        
        public static string greendot = "ball_glass_greenS.gif";
        public static string reddot = "ball_glass_redS.gif";

        public static string REFEditIcon = "ExcelEditIcon.png";
        public static string REFCloseIcon = "ExcelREFClose.png";

        /// <summary>
        /// Joins the REFEditIcon field onto the resource folder. Like every property here, it is
        /// recomputed on each get and never cached.
        /// </summary>
        public static string ExcelREFEditIcon 
        { 
            get
            {
                return Path.Combine(Path.Combine(AssemblyDirectory, resourcedir), REFEditIcon);
            }
        }
        
        public static string ExcelREFCloseIcon
        {
            get
            {
                return Path.Combine(Path.Combine(AssemblyDirectory, resourcedir), REFCloseIcon);
            }
        }

        /// <summary>
        /// Example: with the assembly in D:\Bin and the fields at their initial values, this
        /// returns D:\Bin\Resources\AddNew.png.
        /// </summary>
        public static string EditImageFilePath { get => Path.Combine(Path.Combine(AssemblyDirectory, resourcedir), editimagename); }
        public static string DeleteImageFilePath { get => Path.Combine(Path.Combine(AssemblyDirectory, resourcedir), deleteimagename); }
        public static string ConfigImageFilePath { get => Path.Combine(Path.Combine(AssemblyDirectory, resourcedir), configimagename); }
        
        /// <summary>
        /// The two status-dot properties differ only in the file name they append.
        /// </summary>
        public static string ConnectionStatusRed { get => Path.Combine(Path.Combine(AssemblyDirectory, resourcedir), reddot); }
        public static string ConnectionStatusGreen { get => Path.Combine(Path.Combine(AssemblyDirectory, resourcedir), greendot); }

        public static string RefreshFilePath { get => Path.Combine(Path.Combine(AssemblyDirectory, resourcedir), refreshname); }
        public static string RefreshFolderFilePath { get => Path.Combine(Path.Combine(AssemblyDirectory, resourcedir), refreshfoldername); }
        public static string HelpIconFilePath { get => Path.Combine(Path.Combine(AssemblyDirectory, resourcedir), helpiconName); }

        /// <summary>
        /// Uses Assembly.Location of the assembly that holds ImageHelper, so resources are looked
        /// up next to that DLL, not next to the host executable. It is evaluated again on every
        /// access.
        /// </summary>
        public static string AssemblyDirectory => Path.GetDirectoryName(Assembly.GetAssembly(typeof(ImageHelper)).Location);

        public static string CloseImageFilePath { get => Path.Combine(Path.Combine(AssemblyDirectory, resourcedir), closeimgname); }
        public static string ErrorImageFilePath { get => Path.Combine(Path.Combine(AssemblyDirectory, resourcedir), errorimgname); }
        public static string FolderImageFilePath { get => Path.Combine(Path.Combine(AssemblyDirectory, resourcedir), folderimgname); }
        public static string ShortcutFolderImageFilePath { get => Path.Combine(Path.Combine(AssemblyDirectory, resourcedir), shortuctfolderimgname); }

        public static string FuturesImageFilePath { get => Path.Combine(Path.Combine(AssemblyDirectory, resourcedir), futuresimgname); }
        public static string NormalRelImageFilePath { get => Path.Combine(Path.Combine(AssemblyDirectory, resourcedir), normalrelimgname); }
        public static string DefaultColImageFilePath { get => Path.Combine(Path.Combine(AssemblyDirectory, resourcedir), defaultcolimgname); }
        public static string NormalColImageFilePath { get => Path.Combine(Path.Combine(AssemblyDirectory, resourcedir), normalcolimgname); }
        
    }
}
