/*
 * Exercises the generic undo/redo history through its public calls: each test records states with
 * AddUndo, walks back and forward with Undo and Redo, and probes CheckUndo and CheckRedo.
 */
using System.Collections.Generic;
using TalvoNo.Utility;
using Xunit;

namespace TalvoNo.Tests
{
    public class UndoRedoManagerCoreTests
    {
        [Fact]
        public void UndoAndRedoGiveBackTheStatesInOrder()
        {
            UndoRedoManagerCore<List<string>> history = new UndoRedoManagerCore<List<string>>(10);
            List<string> clips = new List<string> { "a" };
            history.AddUndo(clips);
            // The same list is changed after being recorded, so the expected results only hold if
            // each AddUndo keeps its own snapshot.
            clips.Add("b");
            history.AddUndo(clips);
            clips.Add("c");
            history.AddUndo(clips);

            // The last recorded state counts as current, so the first Undo yields the one before
            // it.
            Assert.Equal(new[] { "a", "b" }, history.Undo());
            Assert.Equal(new[] { "a" }, history.Undo());
            Assert.False(history.CheckUndo());
            Assert.Equal(new[] { "a", "b" }, history.Redo());
            Assert.Equal(new[] { "a", "b", "c" }, history.Redo());
            Assert.False(history.CheckRedo());
            // With nothing left to redo, Redo returns null rather than throwing.
            Assert.Null(history.Redo());
        }

        [Fact]
        public void ANewEntryClearsTheRedoSide()
        {
            UndoRedoManagerCore<List<string>> history = new UndoRedoManagerCore<List<string>>(10);
            history.AddUndo(new List<string> { "a" });
            history.AddUndo(new List<string> { "b" });
            history.Undo();
            Assert.True(history.CheckRedo());

            history.AddUndo(new List<string> { "c" });

            Assert.False(history.CheckRedo());
            Assert.Equal(new[] { "a" }, history.Undo());
        }

        [Fact]
        public void TheHistoryKeepsItsLimit()
        {
            // With a limit of 2, adding a, b and c drops a, so only one Undo step remains.
            UndoRedoManagerCore<List<string>> history = new UndoRedoManagerCore<List<string>>(2);
            history.AddUndo(new List<string> { "a" });
            history.AddUndo(new List<string> { "b" });
            history.AddUndo(new List<string> { "c" });

            Assert.Equal(new[] { "b" }, history.Undo());
            Assert.False(history.CheckUndo());
        }
    }
}
