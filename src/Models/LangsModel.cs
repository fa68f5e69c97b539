/*
 * Loads a list of LangModel entries from the first file with a "lang" extension in a directory,
 * either the application base directory or a given path. The file is read line by line, and the
 * whole text is deserialized as a JSON array. The entries are added to Langs one by one. If no
 * such file exists, Langs stays empty.
 */
using FlowCheckMac_Net4.PublicUtilities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;

namespace FlowCheckMac_Net4.Models
{
    public class LangsModel:INotifyPropertyChanged
    {
        /// <summary>
        /// Stays null when no lang file is found; the constructors use that to skip loading.
        /// </summary>
        private string _fileName = null;

        private List<LangModel> _langs = new List<LangModel>();
        public List<LangModel> Langs
        {
            get { return _langs; }
            set { SetProperty(ref _langs, value, "Langs"); }
        }

        public LangsModel()
        {
            var files = GetFilesByDir(AppDomain.CurrentDomain.BaseDirectory, "lang");

            // Only the first match is used, in the order GetFiles returns them, which the library
            // does not promise to be sorted.
            if (files.Count > 0)
                _fileName = files[0].FullName;

            if (!string.IsNullOrEmpty(_fileName))
            {
                StringBuilder stringBuilder = new StringBuilder();
                // FileShare.ReadWrite lets the file be read even while another process has it open
                // for writing.
                using (FileStream fileStream = File.Open(_fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (StreamReader readFromText = new StreamReader(fileStream))
                    {
                        string line = "";
                        while ((line = readFromText.ReadLine()) != null)
                        {
                            stringBuilder.AppendLine(line);
                        }
                        readFromText.Close();
                    }
                    fileStream.Close();
                }
                // Expects a JSON array of objects whose fields map to Title, Family and FontSize.
                List<LangModel> langModels = JsonConvert.DeserializeObject<List<LangModel>>(stringBuilder.ToString());
                foreach (var lang in langModels)
                {
                    // Adding to the existing list does not go through the setter, so no Langs
                    // change is raised while loading.
                    Langs.Add(lang);
                }
                stringBuilder = null;
            }
        }

        /// <summary>
        /// Same loading as the parameterless constructor, but it searches the given directory.
        /// </summary>
        public LangsModel(string path)
        {
            var files = GetFilesByDir(path, "lang");

            if (files.Count > 0)
                _fileName = files[0].FullName;

            if (!string.IsNullOrEmpty(_fileName))
            {
                StringBuilder stringBuilder = new StringBuilder();
                using (FileStream fileStream = File.Open(_fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (StreamReader readFromText = new StreamReader(fileStream))
                    {
                        string line = "";
                        while ((line = readFromText.ReadLine()) != null)
                        {
                            stringBuilder.AppendLine(line);
                        }
                        readFromText.Close();
                    }
                    fileStream.Close();
                }
                List<LangModel> langModels = JsonConvert.DeserializeObject<List<LangModel>>(stringBuilder.ToString());
                foreach (var lang in langModels)
                {
                    Langs.Add(lang);
                }
                stringBuilder = null;
            }
        }

        
        /// <summary>
        /// Only files directly in the directory are checked. The text after the last dot is
        /// compared with the suffix, and case matters: "zh.lang" matches, "zh.LANG" does not. A
        /// name with no dot gives LastIndexOf -1, so the whole name is compared and a file named
        /// "lang" matches.
        /// </summary>
        private List<FileInfo> GetFilesByDir(string path, string suffix)
        {
            DirectoryInfo directory = new DirectoryInfo(path);
            FileInfo[] files = directory.GetFiles();
            List<FileInfo> fileInfos = new List<FileInfo>();//只查询文件夹第一级文件夹
            for (int i = 0; i < files.Length; i++)
            {
                string name = files[i].Name;
                if (name.Substring(name.LastIndexOf(".") + 1) == suffix)
                {
                    fileInfos.Add(files[i]);
                }
            }
            return fileInfos;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnProperyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Assigning a new list raises a Langs change even if it is the same list.
        /// </summary>
        public void SetProperty<T>(ref T storage, T value, string propertyName)
        {
            storage = value;
            OnProperyChanged(propertyName);
        }
    }
}
