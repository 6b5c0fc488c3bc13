// Example: Explorer's part for BrisaNex.SharpShell's menus. It offers each menu registered
// (COMServerAssociation) for what was right-clicked, hands it the selected items or the folder,
// prints the menu it builds and clicks the item named after -click.
//   ExplorerMenu.exe [-click ITEM] PATH...              right-click on selected files and folders
//   ExplorerMenu.exe [-click ITEM] -background FOLDER   right-click on a folder's empty space
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BrisaNex.SharpShell;
using SharpShell.Attributes;
using SharpShell.SharpContextMenu;

namespace BrisaNex.SharpShell.Example
{
    public static class ExplorerMenu
    {
        public static int Main(string[] args)
        {
            var arguments = args.ToList();
            string click = null, folder = null;
            var index = arguments.IndexOf("-click");
            if (index >= 0 && index + 1 < arguments.Count)
            {
                click = arguments[index + 1];
                arguments.RemoveRange(index, 2);
            }
            index = arguments.IndexOf("-background");
            if (index >= 0 && index + 1 < arguments.Count)
            {
                // Explorer hands full paths without a trailing separator (Desktop/ is the Desktop).
                folder = Path.GetFullPath(Path.Combine(arguments[index + 1], "."));
                arguments.RemoveRange(index, 2);
            }
            var selected = arguments.Select(a => Path.GetFullPath(Path.Combine(a, "."))).ToList();
            if (folder == null && selected.Count == 0)
            {
                Console.Error.WriteLine("ExplorerMenu.exe [-click ITEM] PATH... | [-click ITEM] -background FOLDER");
                return 2;
            }

            var items = new List<ToolStripItem>();
            foreach (var type in typeof(BrisaNexMenu).Assembly.GetTypes()
                         .Where(t => typeof(SharpContextMenu).IsAssignableFrom(t) && Offered(t, folder, selected)))
            {
                var extension = (SharpContextMenu)Activator.CreateInstance(type);
                extension.Initialize(folder, selected);
                var menu = extension.QueryContextMenu();
                if (menu == null)
                {
                    continue;
                }
                Print(menu.Items, "", items);
            }
            if (click == null)
            {
                return 0;
            }

            var item = items.FirstOrDefault(i => i.Text == click);
            if (item == null)
            {
                Console.Error.WriteLine("No menu item " + click);
                return 1;
            }
            item.PerformClick();
            Console.WriteLine("Clicked " + click + "; log: " + SharpContextMenu.LogPath);
            return 0;
        }

        /// <summary>
        /// A folder background is the class Directory\Background; a selection needs every item to
        /// be a file of AllFiles or a folder of Directory.
        /// </summary>
        private static bool Offered(Type type, string folder, List<string> selected)
        {
            var associations = type.GetCustomAttributes<COMServerAssociationAttribute>().ToList();
            if (folder != null)
            {
                return associations.Any(a => a.AssociationType == AssociationType.Class
                                             && a.Associations.Contains(@"Directory\Background"));
            }
            return selected.All(path => associations.Any(a => a.AssociationType
                                                              == (Directory.Exists(path) ? AssociationType.Directory : AssociationType.AllFiles)));
        }

        private static void Print(ToolStripItemCollection menuItems, string indent, List<ToolStripItem> items)
        {
            foreach (ToolStripItem item in menuItems)
            {
                items.Add(item);
                Console.WriteLine(indent + item.Text);
                var menuItem = item as ToolStripMenuItem;
                if (menuItem != null)
                {
                    Print(menuItem.DropDownItems, indent + "  ", items);
                }
            }
        }
    }
}
