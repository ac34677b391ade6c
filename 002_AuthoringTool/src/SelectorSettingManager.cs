/*
 * Keeps the project's selector settings in memory, each a named list of key-to-program pairs, and
 * converts them to and from XML. A manager comes from Create with no data, from raw XML bytes, or
 * from an encrypted file through ImportAsync, and every route ends in the private constructor.
 * Callers then add, rename or remove settings by name, keeping names unique. SaveAsync sends the
 * settings through the service mediator and GetSelectorSettingsEncData exports them; both build
 * their XML with GetSelectorSettingsXml.
 */
using AuthoringTool.Data;
using AuthoringTool.Service;
using Garlatix;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace AuthoringTool {
	public class SelectorSettingManager {
		public IEnumerable<SelectorSetting> SelectorSettings => _collection.Collection;
		private SelectorSettingCollection _collection = new SelectorSettingCollection();

		/// <summary>
		/// The collection stays empty when the XML is null or holds no settings. NextId is the
		/// larger of the stored counter and the highest id plus one, so new ids do not collide even
		/// if the counter lags: a counter of 3 with ids 1 and 5 gives 6.
		/// </summary>
		private SelectorSettingManager(SelectorSettingsXml xmlData) {
			if (xmlData?.SelectorSettingList?.Count > 0) {
				_collection.NextId = Math.Max(xmlData.NextSettingId, xmlData.SelectorSettingList.Max((setting) => { return setting.Id; }) + 1u);

				xmlData.SelectorSettingList.ForEach((settingXml) => {
					_collection.Add(new SelectorSetting() {
						Id = settingXml.Id,
						Name = settingXml.Name,
						LastUpdated = settingXml.LastUpdated,
						ProgramKeyPairs = settingXml.KeyValueList?.Select((pair) => new ProgramKeyPair(pair.Key, pair.ProgramId))?.ToList() ?? new List<ProgramKeyPair>(),
					});
				});
			}
		}

		public static SelectorSettingManager Create() {
			return new SelectorSettingManager(null);
		}

		public static SelectorSettingManager Create(byte[] data) {
			var xml = XmlHelper.Deserialize<SelectorSettingsXml>(data);
			// A failed deserialization gives null rather than an empty manager.
			if (xml == null) {
				return null;
			}

			return new SelectorSettingManager(xml);
		}

		public Task<bool?> SaveAsync() {
			var mediator = ServiceMediator.Mediator;
			// The mediator and the XML snapshot are taken on the calling thread, so edits made
			// after this call are not part of what gets saved.
			var xmlData = GetSelectorSettingsXml();

			return Task.Run<bool?>(() => {
				byte[] data;
				if (!XmlHelper.Serialize(xmlData, out data)) {
					return false;
				}

				var result = mediator.SaveProjectAsync(ProjectFileType.SelectorSettings, data).Result;
				// Maps the pipe result to true on success and false on failure, and to null for a
				// communication error or any other code.
				switch (result) {
					case ServiceMediator.PipeResultCode.Success:
						return true;
					case ServiceMediator.PipeResultCode.Failed:
						return false;
					case ServiceMediator.PipeResultCode.CommunicationError:
					default:
						return null;
				}
			});
		}

		public IEnumerable<SelectorSetting> GetAllSettings() {
			// Returns a copy, so callers can iterate over it while the collection is being
			// modified.
			return SelectorSettings.ToList();
		}

		public bool AddSetting(string settingName) {
			if (GetSelectorSetting(settingName) != null) {
				return false;
			}

			_collection.Add(new SelectorSetting(settingName));
			return true;
		}

		public bool AddSetting(SelectorSetting newSetting) {
			if (GetSelectorSetting(newSetting.Name) != null) {
				return false;
			}

			_collection.Add(newSetting);
			return true;
		}

		public bool UpdateSetting(SelectorSetting newSetting, string oldName) {
			if (string.IsNullOrEmpty(oldName) || newSetting == null) {
				return false;
			}

			// Rejects a rename onto another setting's name, while keeping the same name passes
			// because the match excludes oldName. With settings A and B, renaming A to B fails and
			// renaming A to A succeeds.
			if (GetSelectorSettingEx(newSetting.Name, oldName) != null) {
				return false;
			}

			var target = GetSelectorSetting(oldName);
			if (target == null) {
				return false;
			}

			// The replacement takes the old position, which keeps the list order, and gets a fresh
			// local timestamp.
			var index = _collection.IndexOf(target);
			_collection.Remove(target);

			newSetting.LastUpdated = DateTime.Now;
			_collection.Insert(index, newSetting);
			return true;
		}

		public bool RemoveSetting(string name) {
			var target = GetSelectorSetting(name);
			if (target == null) {
				return false;
			}

			_collection.Remove(target);
			return true;
		}

		public SelectorSetting GetSelectorSetting(string name) {
			return SelectorSettings.FirstOrDefault((setting) => {
				// Uses a culture-sensitive, case-sensitive comparison, and the first match wins.
				return string.Compare(setting.Name, name) == 0;
			});
		}

		public SelectorSetting GetSelectorSetting(long id) {
			return SelectorSettings.FirstOrDefault((setting) => {
				return setting.Id == id;
			});
		}

		public SelectorSetting GetSelectorSettingEx(string name, string exName) {
			return SelectorSettings.FirstOrDefault((setting) => {
				return (string.Compare(setting.Name, name) == 0 && string.Compare(setting.Name, exName) != 0);
			});
		}

		public IEnumerable<SelectorSetting> GetParent(Program pg) {
			return SelectorSettings.Where(ss => ss.CheckContainsProgram(pg.Id));
		}

		public SelectorSettingsXml GetSelectorSettingsXml() {
			return new SelectorSettingsXml() { 
				NextSettingId = _collection.NextId,
				SelectorSettingList = SelectorSettings.Select((setting) => {
					return new SelectorSettingTag() {
						Id = setting.Id,
						Name = setting.Name,
						LastUpdated = setting.LastUpdated,
						KeyValueList = setting.ProgramKeyPairs.Select((pair) => {
							return new SelectorPairTag() { 
								Key = pair.KeyCode,
								ProgramId = pair.ProgramId,
							};
						})?.ToList(),
                    };
				})?.ToList(),
			};
		}

		/// <summary>
		/// Returns null when serialization fails.
		/// </summary>
		public byte[] GetSelectorSettingsEncData() {
			byte[] data = null;

			byte[] xmlData;
			if (XmlHelper.Serialize(GetSelectorSettingsXml(), out xmlData)) {
				data = ByteArrayObfuscationHelper.Encrypt(xmlData);
			}

			return data;
		}

		public static Task<SelectorSettingManager> ImportAsync(string path) {
			return Task.Run(() => {
				byte[] data = null;
                using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read)) {
					data = new byte[fs.Length];
					fs.Read(data, 0, data.Length);
                    fs.Close();
                }

				// A file read error surfaces as a faulted task, and XML that cannot be read after
				// decryption gives null.
				var xmlData = XmlHelper.Deserialize<SelectorSettingsXml>(ByteArrayObfuscationHelper.Decrypt(data));
				return (xmlData != null) ? new SelectorSettingManager(xmlData) : null;
			});
		}
	}
}
