using System;
using System.Collections.Generic;
using TaldaVo.ConnectLink.ImageEditor;
using Xunit;

namespace TaldaVoConnectLinkGui.Tests
{
    /// <summary>
    /// Undo/redo of the image editor: the tools' edits land on one HistoryCommandStack.
    /// </summary>
    public class HistoryCommandStackTests
    {
        /// <summary>
        /// An edit that writes its value into a shared list on redo and takes it out on undo, as
        /// the tools do with their image, strokes and text. Undo/Redo enqueue again, as a tool
        /// does when its change events fire during undo.
        /// </summary>
        private class Edit : HistoryCommandItem
        {
            private readonly HistoryCommandStack mStack;
            private readonly List<string> mDocument;
            private readonly string mValue;
            public bool Purged;
            public Edit Absorb;

            public Edit(HistoryCommandStack stack, List<string> document, string value) : base(stack)
            {
                mStack = stack;
                mDocument = document;
                mValue = value;
            }

            public override void Undo()
            {
                mDocument.Remove(mValue);
                mStack.Enqueue(new Edit(mStack, mDocument, "echo"));
            }

            public override void Redo()
            {
                mDocument.Add(mValue);
                mStack.Enqueue(new Edit(mStack, mDocument, "echo"));
            }

            public override bool Merge(HistoryCommandItem newitem)
            {
                return newitem == Absorb;
            }

            public override void Purge()
            {
                Purged = true;
                base.Purge();
            }
        }

        [Fact]
        public void UndoAndRedoWalkTheHistoryWithoutRecordingTheReplay()
        {
            var stack = new HistoryCommandStack();
            var document = new List<string>();
            int changes = 0;
            stack.StackChanged += (s, e) => changes++;

            foreach (var value in new[] { "a", "b" })
            {
                document.Add(value);
                stack.Enqueue(new Edit(stack, document, value));
            }

            stack.Undo();
            stack.Undo();
            Assert.Empty(document);
            Assert.False(stack.CanUndo);
            Assert.True(stack.CanRedo);

            stack.Redo();
            Assert.Equal(new[] { "a" }, document);
            Assert.True(stack.CanUndo);
            Assert.True(stack.CanRedo);
            Assert.Equal(5, changes);

            // The echoes enqueued during undo/redo were dropped: one undo step remains.
            stack.Undo();
            Assert.False(stack.CanUndo);
            Assert.Throws<InvalidOperationException>(() => stack.Undo());
        }

        [Fact]
        public void NewEditPurgesRedoAndMergedItemsTakeNoStep()
        {
            var stack = new HistoryCommandStack();
            var document = new List<string>();
            var first = new Edit(stack, document, "a");
            var undone = new Edit(stack, document, "b");
            stack.Enqueue(first);
            stack.Enqueue(undone);
            stack.Undo();

            var absorbed = new Edit(stack, document, "c");
            first.Absorb = absorbed;
            stack.Enqueue(absorbed);

            Assert.True(undone.Purged);
            Assert.False(stack.CanRedo);
            stack.Undo();
            Assert.False(stack.CanUndo);
            Assert.Empty(document);
        }

        [Fact]
        public void NewEditTellsListenersThatRedoIsGone()
        {
            var stack = new HistoryCommandStack();
            var document = new List<string>();
            stack.Enqueue(new Edit(stack, document, "a"));
            stack.Undo();
            bool canRedoSeen = true;
            stack.StackChanged += (s, e) => canRedoSeen = stack.CanRedo;

            stack.Enqueue(new Edit(stack, document, "b"));

            Assert.False(canRedoSeen);
        }
    }
}
