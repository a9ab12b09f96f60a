// Stand-in for the third-party ImageListView control (Evvevia.Windows.Forms.OriginalImageListView),
// whose source the project does not hold: a list of image files, one row per file with its
// name, dimensions and size, and an item collection whose items read their details from the
// file. The real control shows thumbnails and caches them in the background.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Evvevia.Windows.Forms.OriginalImageListView
{
    public class ImageListView : UserControl
    {
        private readonly ListView lvwItems;

        public ImageListView()
        {
            lvwItems = new ListView();
            lvwItems.Dock = DockStyle.Fill;
            lvwItems.View = View.Details;
            lvwItems.FullRowSelect = true;
            lvwItems.Columns.Add("Name", 260);
            lvwItems.Columns.Add("Dimensions", 100);
            lvwItems.Columns.Add("Size", 90);
            Controls.Add(lvwItems);
            Items = new ImageListViewItemCollection(this);
        }

        public ImageListViewItemCollection Items { get; private set; }

        /// <summary>
        /// The items of an ImageListView, in the order they were added.
        /// </summary>
        public class ImageListViewItemCollection : IEnumerable<ImageListViewItem>
        {
            private readonly ImageListView owner;
            private readonly List<ImageListViewItem> items = new List<ImageListViewItem>();

            internal ImageListViewItemCollection(ImageListView owner)
            {
                this.owner = owner;
            }

            public int Count
            {
                get { return items.Count; }
            }

            public ImageListViewItem this[int index]
            {
                get { return items[index]; }
            }

            public void Add(string filename)
            {
                Add(new ImageListViewItem(filename));
            }

            public void Add(ImageListViewItem item)
            {
                items.Add(item);
                string dims = item.Dimensions.IsEmpty ? "" : String.Format("{0} x {1}", item.Dimensions.Width, item.Dimensions.Height);
                owner.lvwItems.Items.Add(new ListViewItem(new[] { item.FileName, dims, String.Format("{0:N0} KB", (item.FileSize + 1023) / 1024) }));
            }

            public void Clear()
            {
                items.Clear();
                owner.lvwItems.Items.Clear();
            }

            public IEnumerator<ImageListViewItem> GetEnumerator()
            {
                return items.GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return items.GetEnumerator();
            }
        }
    }

    /// <summary>
    /// One image file. Its dates (UTC), size and, through the program's image reader
    /// (Processor.LoadImage), its dimensions and resolution (dots per inch) are read when the
    /// item is made; a file that cannot be read as an image has empty dimensions.
    /// </summary>
    public class ImageListViewItem
    {
        public ImageListViewItem(string filename)
        {
            FileName = Path.GetFullPath(filename);
            FileInfo fi = new FileInfo(FileName);
            if (!fi.Exists) return;
            FileSize = fi.Length;
            DateCreated = fi.CreationTimeUtc;
            DateModified = fi.LastWriteTimeUtc;
            DateAccessed = fi.LastAccessTimeUtc;
            try
            {
                using (Image img = Processor.LoadImage(FileName, false))
                {
                    Dimensions = img.Size;
                    Resolution = new SizeF(img.HorizontalResolution, img.VerticalResolution);
                }
            }
            catch (Exception)
            {
                // Not an image the program reads: the details stay empty.
            }
        }

        public string FileName { get; private set; }
        public DateTime DateCreated { get; private set; }
        public DateTime DateModified { get; private set; }
        public DateTime DateAccessed { get; private set; }
        public Size Dimensions { get; private set; }
        public SizeF Resolution { get; private set; }
        public long FileSize { get; private set; }
    }
}
