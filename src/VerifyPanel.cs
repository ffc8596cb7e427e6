/*
 * Keeps a fixed list of verification items and shows each one on the overlay as a checkbox row
 * with a note label beside it, plus a button that starts TestRunner.RunAll. Mark updates an item's
 * pass flag and note by id. Checkbox clicks write Passed directly, so a result can also be
 * confirmed by hand. FrameNotes must be called each frame to copy notes into their labels, since
 * the overlay's own Frame does not.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MelonLoader;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace GBCouchTest
{
    // test item list. each has id, label, Passed flag. always interactive so manual confirm works.
    public static class VerifyPanel
    {
        /// <summary>
        /// NoteLabel stays null until BuildWidgets creates the row.
        /// </summary>
        public class Item { public string Id, Label, Note = ""; public bool Passed; public Overlay.Label NoteLabel; }

        /// <summary>
        /// List order is row order on screen; Mark finds items by Id.
        /// </summary>
        public static List<Item> Items = new List<Item>
        {
            new Item{Id="open_close", Label="Menu opens and closes with F2"},
            new Item{Id="toggle", Label="Toggle flips and holds state"},
            new Item{Id="slider", Label="Slider moves and applies value"},
            new Item{Id="dropdown", Label="Cycle-dropdown changes selection"},
            new Item{Id="color_row", Label="Player color rows render and select"},
            new Item{Id="scan", Label="Scene scan finds beast candidates"},
            new Item{Id="self_id", Label="Keyboard player identified (best effort)"},
            new Item{Id="freeze", Label="Freeze engages on you while menu open"},
            new Item{Id="unfreeze", Label="Freeze releases on menu close"},
            new Item{Id="controller", Label="Controllers unaffected (manual confirm)"},
            new Item{Id="no_errors", Label="MelonLoader log clean after session (manual)"}
        };

        // set pass/note by id
        public static void Mark(string id, bool passed, string note)
        {
            // Acts on the first match; an unknown id is ignored.
            var item = Items.Find(x => x.Id == id);
            if (item == null) return;
            item.Passed = passed;
            // An empty or null note leaves the earlier note in place.
            if (!string.IsNullOrEmpty(note)) item.Note = note;
        }

        // build interactive check rows + a test-run button
        public static void BuildWidgets(float y)
        {
            // Needs the overlay built, since labels parent to Panel. With 11 items the button
            // lands 28 + 11*26 + 6 = 320 below the heading.
            Overlay.AddLabel(20f, y, 300f, 22f, "VERIFICATION", 14, Color.white, false);
            y += 28f;
            foreach (var it in Items)
            {
                // Each lambda captures its own loop variable, so every row reads and writes its
                // own item.
                Overlay.AddCheck(20, y, 380f, 22f, it.Label, () => it.Passed, (v) => it.Passed = v);  // manual override
                it.NoteLabel = Overlay.AddLabel(400f, y, 220f, 22f, "", 12, new Color(0.8f, 0.8f, 0.6f), false);  // note slot
                y += 26f;
            }
            y += 6f;
            Overlay.AddButton(20, y, 400f, 30f, "RUN TESTS (scan, identify you, freeze sample)", () => { TestRunner.RunAll(); });
        }

        /// <summary>
        /// Notes change only on screen when this runs.
        /// </summary>
        public static void FrameNotes()
        {
            // push dynamic notes to their labels
            foreach (var it in Items) if (it.NoteLabel != null) it.NoteLabel.Text = it.Note;
        }
    }
}
