/*
 * Tests LangsModel. Built with no argument, it reads the caption file shipped in the program
 * folder. Built with a folder argument that lacks that file, it yields an empty list.
 */
using FlowCheckMac_Net4.Models;
using System;
using System.IO;
using Xunit;

namespace FlowCheckMac_Net4.Tests
{
    public class LangsModelTests
    {
        [Fact]
        public void ShippedLangFileHoldsTheCaptionsTheWindowReads()
        {
            // As App.xaml creates it: from the program's folder.
            LangsModel model = new LangsModel();

            // The window reads captions by index, so the count and the positions are fixed.
            Assert.Equal(26, model.Langs.Count);
            Assert.Equal("打开", model.Langs[5].Title);
            Assert.Equal("关闭", model.Langs[25].Title);
            Assert.Equal("时间", model.Langs[6].Title);
            Assert.Equal("当天累积量", model.Langs[16].Title);
            // Checks every index from 6 through 16, inclusive, for a non-empty caption.
            for (int i = 6; i <= 16; i++)
                Assert.False(string.IsNullOrEmpty(model.Langs[i].Title), "caption " + i);
        }

        [Fact]
        public void FolderWithoutLangFileGivesEmptyList()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            // A different file in the folder must not be read as the caption file.
            File.WriteAllText(Path.Combine(dir, "other.txt"), "[]");
            try
            {
                Assert.Empty(new LangsModel(dir).Langs);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
