/*
 * Заглушка библиотеки VkNet (её нет в реестре пакетов).
 * Wall.GetAsync вызывает метод VK API wall.get по HTTPS и строит посты из JSON-ответа.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using VkNet.Model;

namespace VkNet
{
    public class VkApi
    {
        public WallCategory Wall { get; }

        internal string AccessToken = "";

        public VkApi()
        {
            Wall = new WallCategory(this);
        }

        public void Authorize(ApiAuthParams authParams)
        {
            AccessToken = authParams.AccessToken;
        }
    }
}

namespace VkNet.Model
{
    public class ApiAuthParams
    {
        public string AccessToken { get; set; } = "";
    }

    public class WallGetParams
    {
        public ulong Count { get; set; }
        public long OwnerId { get; set; }
    }

    public class WallGetObject
    {
        public List<Post> WallPosts { get; } = new();
    }

    public class Post
    {
        public long Id { get; set; }
        public string Text { get; set; } = "";
        public bool? IsPinned { get; set; }
        public DateTime? Date { get; set; }
        public List<Attachment> Attachments { get; } = new();
        public Attachment? Attachment => Attachments.Count > 0 ? Attachments[0] : null;
    }

    public class Attachment
    {
        // Photo для фотографии, иначе название типа вложения
        public object Instance { get; set; } = "";
    }

    public class Photo
    {
        public List<PhotoSize> Sizes { get; } = new();

        public override string ToString()
        {
            return "photo";
        }
    }

    public class PhotoSize
    {
        public Uri? Url { get; set; }
    }

    public class WallCategory
    {
        private readonly VkApi api;

        public WallCategory(VkApi api)
        {
            this.api = api;
        }

        public async Task<WallGetObject> GetAsync(WallGetParams getParams)
        {
            string url = $"https://api.vk.com/method/wall.get?owner_id={getParams.OwnerId}&count={getParams.Count}"
                + $"&access_token={Uri.EscapeDataString(api.AccessToken)}&v=5.131";
            using HttpClient client = new();
            using JsonDocument json = JsonDocument.Parse(await client.GetStringAsync(url));

            if (json.RootElement.TryGetProperty("error", out JsonElement error))
            {
                throw new InvalidOperationException(error.GetProperty("error_msg").GetString());
            }

            WallGetObject result = new();
            foreach (JsonElement item in json.RootElement.GetProperty("response").GetProperty("items").EnumerateArray())
            {
                Post post = new()
                {
                    Id = item.GetProperty("id").GetInt64(),
                    Text = item.GetProperty("text").GetString() ?? "",
                    IsPinned = item.TryGetProperty("is_pinned", out JsonElement pinned) && pinned.ToString() is "1" or "True",
                    Date = DateTimeOffset.FromUnixTimeSeconds(item.GetProperty("date").GetInt64()).LocalDateTime
                };
                if (item.TryGetProperty("attachments", out JsonElement attachments))
                {
                    foreach (JsonElement attachment in attachments.EnumerateArray())
                    {
                        string type = attachment.GetProperty("type").GetString() ?? "";
                        object instance = type;
                        if (type == "photo")
                        {
                            Photo photo = new();
                            foreach (JsonElement size in attachment.GetProperty("photo").GetProperty("sizes").EnumerateArray())
                            {
                                photo.Sizes.Add(new PhotoSize { Url = new Uri(size.GetProperty("url").GetString()!) });
                            }
                            instance = photo;
                        }
                        post.Attachments.Add(new Attachment { Instance = instance });
                    }
                }
                result.WallPosts.Add(post);
            }
            return result;
        }
    }
}
