/*
 * Keeps per-chat message lists in a key-value cache under two keys, one for regular messages and
 * one for messages sent offline. It also mirrors image messages as files in the device cache
 * directory. Each write first checks that the chat appears in the chat manager's cached chat list,
 * and purging uses that same list to drop messages of chats that are gone and to delete their
 * image files. Image downloads run as background tasks, so the writing methods return before the
 * files exist on disk. Page-visit tracking is forwarded to the media API only while the network is
 * up.
 */
using Cydarex.Models.ItemModels;
using Cydarex.Services;
using Cydarex.Webservice;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using static Cydarex.Utitlities.MessageUtils;

namespace Cydarex.Managers
{
    public class MessageDataManager : IMessageDataManager
    {
        private readonly IChatDataManager _chatDataManager;
        private readonly IMediaApiWebservice _mediaApiWebservice;
        private readonly IErrorLogger _errorLogger;
        private readonly IMonkeyCacheWrapper _monkeyCache;
        private readonly INetworkService _networkService;
        private readonly IAuthenticationManager _authenticationManager;

        public MessageDataManager(INetworkService networkService, IAuthenticationManager authenticationManager, IChatDataManager chatDataManager, IMediaApiWebservice mediaApiWebservice, IErrorLogger errorLogger, IMonkeyCacheWrapper monkeyCache)
        {
            _networkService = networkService;
            _authenticationManager = authenticationManager;
            _chatDataManager = chatDataManager;
            _mediaApiWebservice = mediaApiWebservice;
            _errorLogger = errorLogger;
            _monkeyCache = monkeyCache;
        }

        /// <summary>
        /// Returns whatever list is stored under the regular message key; the callers here treat
        /// null as an empty cache.
        /// </summary>
        public List<MessageData> GetMessageDataFromCache()
        {
            return _monkeyCache.GetFromCache<List<MessageData>>("message");
        }

        public List<MessageData> GetOfflineSentMessageDataFromCache()
        {
            return _monkeyCache.GetFromCache<List<MessageData>>("offline_message");
        }

        /// <summary>
        /// The chat manager purges first, so the chat list read next is already trimmed. Messages
        /// are then split by whether their chat id is still in that list. Example: chats {A} and
        /// messages A1 and B1 (an image) lead to B1's file being deleted and only A1 being saved
        /// back. With no cached chats or no cached messages, nothing changes.
        /// </summary>
        public void PurgeUnnecessaryCacheData()
        {
            _chatDataManager.PurgeUnnecessaryCacheData();
            var chatInfoFromCache = _chatDataManager.GetChatItemModelsFromCache();

            if (chatInfoFromCache != null && chatInfoFromCache.Any())
            {
                var messageDataFromCache = GetMessageDataFromCache();

                if (messageDataFromCache != null && messageDataFromCache.Any())
                {
                    var validChatIds = chatInfoFromCache.Select(c => c.ChatId);
                    var validMessageData = messageDataFromCache.Where(c => validChatIds.Contains(c.ChatId));

                    var invalidData = messageDataFromCache.Except(validMessageData);

                    ProcessImageFilePurging(invalidData);
                    ProcessMessageDataPurging(validMessageData);
                }
            }

        }

        /// <summary>
        /// Replaces every cached message of one chat with the given list and keeps the other chats'
        /// messages. The first item's chat id stands for the whole list, so the list is expected to
        /// be non-empty and to hold a single chat. Example: a cache of A×3 and B×2, given A×4, is
        /// saved as B×2 then A×4, six items in all. If the chat is not in the cached chat list,
        /// nothing is saved or downloaded.
        /// </summary>
        public void AddMessageDataToCache(List<MessageData> messagesData)
        {
            var chatIdToAdd = messagesData.FirstOrDefault().ChatId;
            if (!HasTopicDataInCache(chatIdToAdd))
                return;

            var dataFromCache = GetMessageDataFromCache();
            var dataToSet = new List<MessageData>();

            if (dataFromCache != null)
            {
                var dataToRetain = new List<MessageData>();
                var dataWithExisitingChatId = dataFromCache.Where(c => c.ChatId == chatIdToAdd);

                dataToRetain = dataFromCache.Except(dataWithExisitingChatId).ToList();

                if (dataToRetain != null && dataToRetain.Any())
                {
                    dataToSet.AddRange(dataToRetain);
                }
            }

            dataToSet.AddRange(messagesData);

            _monkeyCache.SaveToCache<List<MessageData>>(dataToSet, "message");

            // Image messages carry the file name in Content; fetching them is started here and not
            // awaited.
            var messageWithImages = messagesData.Where(s => s.MessageType == MessageType.Image.ToString()).ToList();

            if (messageWithImages.Any())
            {
                DownloadImagesToCache(messageWithImages);
            }

        }

        /// <summary>
        /// Unlike the regular cache, all existing offline entries are kept and the new messages are
        /// appended, so repeated calls for the same chat add up.
        /// </summary>
        public void AddOfflineSentMessageDataToCache(List<MessageData> messagesData)
        {
            var chatIdToAdd = messagesData.FirstOrDefault().ChatId;
            if (!HasTopicDataInCache(chatIdToAdd))
                return;

            var dataFromCache = GetOfflineSentMessageDataFromCache();
            var dataToSet = new List<MessageData>();

            if (dataFromCache != null)
            {
                var dataToRetain = new List<MessageData>();
                var dataWithExisitingChatId = dataFromCache.Where(c => c.ChatId == chatIdToAdd);

                dataToRetain = dataFromCache.ToList();

                if (dataToRetain != null && dataToRetain.Any())
                {
                    dataToSet.AddRange(dataToRetain);
                }
            }

            dataToSet.AddRange(messagesData);

            _monkeyCache.SaveToCache<List<MessageData>>(dataToSet, "offline_message");

            var messageWithImages = messagesData.Where(s => s.MessageType == MessageType.Image.ToString()).ToList();

            if (messageWithImages.Any())
            {
                DownloadImagesToCache(messageWithImages);
            }
        }

        /// <summary>
        /// Drops every offline entry whose chat id matches the first given message and keeps the
        /// other chats. The list is written back only when an offline list already existed. Image
        /// messages in the input are then fetched into the file cache, as in the add methods.
        /// </summary>
        public void RemoveOfflineSentMessageDataToCache(List<MessageData> messagesData)
        {
            var chatIdToRemove = messagesData.FirstOrDefault().ChatId;
            if (!HasTopicDataInCache(chatIdToRemove))
                return;

            var dataFromCache = GetOfflineSentMessageDataFromCache();
            var dataToSet = new List<MessageData>();

            if (dataFromCache != null)
            {
                var dataToRetain = new List<MessageData>();
                var dataWithExisitingChatId = dataFromCache.Where(c => c.ChatId == chatIdToRemove);

                dataToRetain = dataFromCache.Except(dataWithExisitingChatId).ToList();

                if (dataToRetain != null && dataToRetain.Any())
                {
                    dataToSet.AddRange(dataToRetain);
                }

                _monkeyCache.SaveToCache<List<MessageData>>(dataToSet, "offline_message");
            }

            var messageWithImages = messagesData.Where(s => s.MessageType == MessageType.Image.ToString()).ToList();

            if (messageWithImages.Any())
            {
                DownloadImagesToCache(messageWithImages);
            }
        }

        /// <summary>
        /// Makes no call while offline. Any failure in getting the token or calling the API is
        /// logged and swallowed, so callers never see an exception from it.
        /// </summary>
        public async Task TrackPageVisitEvent(string pageName)
        {
            try
            {
                if (_networkService.IsNetworkAvailable)
                {
                    var idtoken = await _authenticationManager.GetValidIdToken();
                    await _mediaApiWebservice.TrackPageVisitEvent(pageName, idtoken);
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Log(new Exception($"Error calling API for page visit event tracking in {pageName}", ex));
            }
        }

        /// <summary>
        /// Writes nothing when the bytes are null or GetCacheFilePath rejects the name.
        /// </summary>
        private async Task SaveMediaToDeviceAsFile(byte[] imageByteArray, string localFilename)
        {
            if (imageByteArray != null)
            {
                string pathToSave = GetCacheFilePath(localFilename);
                if (pathToSave == null)
                    return;

                await File.WriteAllBytesAsync(pathToSave, imageByteArray);
            }
        }

        private void PurgeUnecessaryImageFiles(List<string> filenamesToDelete)
        {
            foreach (var file in filenamesToDelete)
            {
                var path = GetCacheFilePath(file);

                if (path != null && File.Exists(path))
                {
                    File.Delete(path);
                }
            }
        }

        /// <summary>
        /// Resolves the name against the cache directory and returns it only if the result still
        /// lies inside that directory; otherwise, or for an empty name, it returns null. The prefix
        /// gets a trailing separator so that a sibling such as "/cache2/x" is not taken as inside
        /// "/cache". Example: "a.jpg" gives "&lt;cache&gt;/a.jpg", while "../a.jpg" resolves to the
        /// parent, fails the prefix test and returns null.
        /// </summary>
        private static string GetCacheFilePath(string filename)
        {
            if (string.IsNullOrEmpty(filename))
                return null;

            var baseDirectory = Path.GetFullPath(FileSystem.CacheDirectory);
            var basePrefix = baseDirectory.EndsWith(Path.DirectorySeparatorChar.ToString())
                ? baseDirectory
                : baseDirectory + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(Path.Combine(baseDirectory, filename));

            return fullPath.StartsWith(basePrefix, StringComparison.Ordinal) ? fullPath : null;
        }

        /// <summary>
        /// Download images async and should not block main thread.
        /// </summary>
        private void DownloadImagesToCache(List<MessageData> messageWithImages)
        {
            foreach (var message in messageWithImages)
            {
                // Each image gets its own fire-and-forget task, and errors are logged inside it
                // because nothing awaits the task.
                Task.Run(async () =>
                {
                    try
                    {
                        var chatId = message.ChatId;
                        var imageByteArray = await _mediaApiWebservice.GetMessagingPhotoFromServer(chatId, message.Content);
                        if (imageByteArray != null)
                        {
                            await SaveMediaToDeviceAsFile(imageByteArray, message.Content);
                        }
                    }
                    catch (Exception ex)
                    {
                        var errorMessage = ex.Message;

                        var logException = new Exception($"Failed downloading image {message.Content} from server. Error message: {errorMessage}");
                        _errorLogger.Log(logException);
                    }

                });
            }
        }

        /// <summary>
        /// True only when the chat list is cached and holds an item with exactly this chat id.
        /// </summary>
        private bool HasTopicDataInCache(string chatId)
        {
            var chatInfoFromCache = _chatDataManager.GetChatItemModelsFromCache();
            return (chatInfoFromCache != null && chatInfoFromCache.Any(c => c.ChatId == chatId));
        }

        private void ProcessMessageDataPurging(IEnumerable<MessageData> validMessageData)
        {
            if (validMessageData == null)
            {
                _monkeyCache.RemoveFromCache("message");
            }
            else
            {
                _monkeyCache.SaveToCache(validMessageData.ToList(), "message");
            }
        }

        /// <summary>
        /// Only image messages have files on disk, so other types are filtered out before their
        /// Content values are used as file names to delete.
        /// </summary>
        private void ProcessImageFilePurging(IEnumerable<MessageData> invalidData)
        {
            if (invalidData != null && invalidData.Any())
            {
                var invalidFilenames = invalidData.Where(c => c.MessageType == MessageType.Image.ToString()).Select(c => c.Content);

                if (invalidFilenames != null && invalidFilenames.Any())
                {
                    PurgeUnecessaryImageFiles(invalidFilenames.ToList());
                }
            }
        }
    }
}
