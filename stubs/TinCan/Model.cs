// Stand-in for TinCan (TinCan.NET xAPI client): statement, agent, verb, activity, context and result models serialised as xAPI 1.0.3 JSON.
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TinCan
{
    public abstract class JsonModel
    {
        public abstract JObject ToJObject();

        public string ToJSON(bool pretty = false)
        {
            return ToJObject().ToString(pretty ? Formatting.Indented : Formatting.None);
        }

        internal static string ToTimestamp(DateTime value)
        {
            return value.ToString("o", CultureInfo.InvariantCulture);
        }

        internal static DateTime? ReadTimestamp(JToken token)
        {
            if (token == null || token.Type == JTokenType.Null)
            {
                return null;
            }
            if (token.Type == JTokenType.Date)
            {
                return token.Value<DateTime>();
            }
            return DateTime.Parse(token.Value<string>(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }

        internal static Uri ReadUri(JToken token)
        {
            string text = token?.Type == JTokenType.String ? token.Value<string>() : null;
            return string.IsNullOrEmpty(text) ? null : new Uri(text, UriKind.RelativeOrAbsolute);
        }
    }

    /// <summary>What a statement is about: an Activity or an Agent.</summary>
    public interface StatementTarget
    {
        string ObjectType { get; }
        JObject ToJObject();
    }

    public class LanguageMap : JsonModel
    {
        private readonly Dictionary<string, string> map = new Dictionary<string, string>();

        public LanguageMap()
        {
        }

        public LanguageMap(JObject json)
        {
            if (json == null)
            {
                return;
            }
            foreach (JProperty property in json.Properties())
            {
                map[property.Name] = property.Value.Value<string>();
            }
        }

        public void Add(string language, string value)
        {
            map.Add(language, value);
        }

        public bool isEmpty() => map.Count == 0;

        public override JObject ToJObject()
        {
            var json = new JObject();
            foreach (KeyValuePair<string, string> entry in map)
            {
                json[entry.Key] = entry.Value;
            }
            return json;
        }
    }

    public class AgentAccount : JsonModel
    {
        public Uri homePage;
        public string name;

        public AgentAccount()
        {
        }

        public AgentAccount(JObject json)
        {
            homePage = ReadUri(json["homePage"]);
            name = json.Value<string>("name");
        }

        public override JObject ToJObject()
        {
            var json = new JObject();
            if (homePage != null)
            {
                json["homePage"] = homePage.ToString();
            }
            if (name != null)
            {
                json["name"] = name;
            }
            return json;
        }
    }

    /// <summary>
    /// Only name and account are read and written in this stub. The library's Agent also carries
    /// mbox, mbox_sha1sum and openid, which are lost on a round trip here.
    /// </summary>
    public class Agent : JsonModel, StatementTarget
    {
        public string name;
        public AgentAccount account;

        public virtual string ObjectType => "Agent";

        public Agent()
        {
        }

        public Agent(JObject json)
        {
            name = json.Value<string>("name");
            if (json["account"] is JObject accountJson)
            {
                account = new AgentAccount(accountJson);
            }
        }

        public override JObject ToJObject()
        {
            var json = new JObject { ["objectType"] = ObjectType };
            if (name != null)
            {
                json["name"] = name;
            }
            if (account != null)
            {
                json["account"] = account.ToJObject();
            }
            return json;
        }
    }

    public class Verb : JsonModel
    {
        public Uri id;
        public LanguageMap display;

        public Verb()
        {
        }

        public Verb(JObject json)
        {
            id = ReadUri(json["id"]);
            if (json["display"] is JObject displayJson)
            {
                display = new LanguageMap(displayJson);
            }
        }

        public override JObject ToJObject()
        {
            var json = new JObject();
            if (id != null)
            {
                json["id"] = id.ToString();
            }
            if (display != null && !display.isEmpty())
            {
                json["display"] = display.ToJObject();
            }
            return json;
        }
    }

    /// <summary>
    /// Only name, description and type are kept. The library's definition also has moreInfo,
    /// interactionType and extensions, which this stub drops when reading and never writes.
    /// </summary>
    public class ActivityDefinition : JsonModel
    {
        public LanguageMap name;
        public LanguageMap description;
        public Uri type;

        public ActivityDefinition()
        {
        }

        public ActivityDefinition(JObject json)
        {
            if (json["name"] is JObject nameJson)
            {
                name = new LanguageMap(nameJson);
            }
            if (json["description"] is JObject descriptionJson)
            {
                description = new LanguageMap(descriptionJson);
            }
            type = ReadUri(json["type"]);
        }

        public override JObject ToJObject()
        {
            var json = new JObject();
            if (name != null && !name.isEmpty())
            {
                json["name"] = name.ToJObject();
            }
            if (description != null && !description.isEmpty())
            {
                json["description"] = description.ToJObject();
            }
            if (type != null)
            {
                json["type"] = type.ToString();
            }
            return json;
        }
    }

    public class Activity : JsonModel, StatementTarget
    {
        public string id;
        public ActivityDefinition definition;

        public string ObjectType => "Activity";

        public Activity()
        {
        }

        public Activity(JObject json)
        {
            id = json.Value<string>("id");
            if (json["definition"] is JObject definitionJson)
            {
                definition = new ActivityDefinition(definitionJson);
            }
        }

        public override JObject ToJObject()
        {
            var json = new JObject { ["objectType"] = ObjectType };
            if (id != null)
            {
                json["id"] = id;
            }
            if (definition != null)
            {
                json["definition"] = definition.ToJObject();
            }
            return json;
        }
    }

    /// <summary>
    /// Only parent and grouping are kept. The library's ContextActivities also has category and
    /// other, which this stub drops.
    /// </summary>
    public class ContextActivities : JsonModel
    {
        public List<Activity> parent;
        public List<Activity> grouping;

        public ContextActivities()
        {
        }

        public ContextActivities(JObject json)
        {
            parent = ReadList(json["parent"]);
            grouping = ReadList(json["grouping"]);
        }

        public override JObject ToJObject()
        {
            var json = new JObject();
            WriteList(json, "parent", parent);
            WriteList(json, "grouping", grouping);
            return json;
        }

        private static List<Activity> ReadList(JToken token)
        {
            if (token is JObject single)
            {
                return new List<Activity> { new Activity(single) };
            }
            if (token is JArray array)
            {
                var list = new List<Activity>();
                foreach (JToken item in array)
                {
                    list.Add(new Activity((JObject)item));
                }
                return list;
            }
            return null;
        }

        private static void WriteList(JObject json, string name, List<Activity> list)
        {
            if (list == null || list.Count == 0)
            {
                return;
            }
            var array = new JArray();
            foreach (Activity activity in list)
            {
                array.Add(activity.ToJObject());
            }
            json[name] = array;
        }
    }

    /// <summary>
    /// Only contextActivities, revision and extensions are kept. The library's Context also has
    /// registration, instructor, team, platform, language and a statement reference, none of which
    /// is read or written here.
    /// </summary>
    public class Context : JsonModel
    {
        public ContextActivities contextActivities;
        public string revision;
        public Extensions extensions;

        public Context()
        {
        }

        public Context(JObject json)
        {
            if (json["contextActivities"] is JObject activitiesJson)
            {
                contextActivities = new ContextActivities(activitiesJson);
            }
            revision = json.Value<string>("revision");
            if (json["extensions"] is JObject extensionsJson)
            {
                extensions = new Extensions(extensionsJson);
            }
        }

        public override JObject ToJObject()
        {
            var json = new JObject();
            if (contextActivities != null)
            {
                json["contextActivities"] = contextActivities.ToJObject();
            }
            if (revision != null)
            {
                json["revision"] = revision;
            }
            if (extensions != null && !extensions.isEmpty())
            {
                json["extensions"] = extensions.ToJObject();
            }
            return json;
        }
    }

    public class Score : JsonModel
    {
        public double? scaled;
        public double? raw;
        public double? min;
        public double? max;

        public Score()
        {
        }

        public Score(JObject json)
        {
            scaled = json.Value<double?>("scaled");
            raw = json.Value<double?>("raw");
            min = json.Value<double?>("min");
            max = json.Value<double?>("max");
        }

        public override JObject ToJObject()
        {
            var json = new JObject();
            if (scaled != null)
            {
                json["scaled"] = scaled.Value;
            }
            if (raw != null)
            {
                json["raw"] = raw.Value;
            }
            if (min != null)
            {
                json["min"] = min.Value;
            }
            if (max != null)
            {
                json["max"] = max.Value;
            }
            return json;
        }
    }

    public class Result : JsonModel
    {
        public bool? completion;
        public bool? success;
        public string response;
        public TimeSpan? duration;
        public Score score;
        public Extensions extensions;

        public Result()
        {
        }

        public Result(JObject json)
        {
            completion = json.Value<bool?>("completion");
            success = json.Value<bool?>("success");
            response = json.Value<string>("response");
            string durationText = json.Value<string>("duration");
            if (durationText != null)
            {
                duration = System.Xml.XmlConvert.ToTimeSpan(durationText);
            }
            if (json["score"] is JObject scoreJson)
            {
                score = new Score(scoreJson);
            }
            if (json["extensions"] is JObject extensionsJson)
            {
                extensions = new Extensions(extensionsJson);
            }
        }

        public override JObject ToJObject()
        {
            var json = new JObject();
            if (completion != null)
            {
                json["completion"] = completion.Value;
            }
            if (success != null)
            {
                json["success"] = success.Value;
            }
            if (response != null)
            {
                json["response"] = response;
            }
            if (duration != null)
            {
                json["duration"] = System.Xml.XmlConvert.ToString(duration.Value);
            }
            if (score != null)
            {
                json["score"] = score.ToJObject();
            }
            if (extensions != null && !extensions.isEmpty())
            {
                json["extensions"] = extensions.ToJObject();
            }
            return json;
        }
    }

    /// <summary>
    /// The library's Statement also has stored, authority and version. This stub does not keep
    /// them, so a statement read back from an LRS loses those properties.
    /// </summary>
    public class Statement : JsonModel
    {
        public Guid? id;
        public Agent actor;
        public Verb verb;
        public StatementTarget target;
        public Result result;
        public Context context;
        public DateTime? timestamp;

        public Statement()
        {
        }

        public Statement(JObject json)
        {
            string idText = json.Value<string>("id");
            if (idText != null)
            {
                id = Guid.Parse(idText);
            }
            if (json["actor"] is JObject actorJson)
            {
                actor = new Agent(actorJson);
            }
            if (json["verb"] is JObject verbJson)
            {
                verb = new Verb(verbJson);
            }
            if (json["object"] is JObject objectJson)
            {
                string objectType = objectJson.Value<string>("objectType");
                // Only "Agent" gets its own type here. Any other objectType, including "Group",
                // "StatementRef" or "SubStatement", is read as an Activity, so its other
                // properties are lost. The library builds the matching Group, StatementRef or
                // SubStatement instead.
                target = objectType == "Agent" ? new Agent(objectJson) : new Activity(objectJson);
            }
            if (json["result"] is JObject resultJson)
            {
                result = new Result(resultJson);
            }
            if (json["context"] is JObject contextJson)
            {
                context = new Context(contextJson);
            }
            timestamp = ReadTimestamp(json["timestamp"]);
        }

        public override JObject ToJObject()
        {
            var json = new JObject();
            if (id != null)
            {
                json["id"] = id.Value.ToString();
            }
            if (actor != null)
            {
                json["actor"] = actor.ToJObject();
            }
            if (verb != null)
            {
                json["verb"] = verb.ToJObject();
            }
            if (target != null)
            {
                json["object"] = target.ToJObject();
            }
            if (result != null)
            {
                json["result"] = result.ToJObject();
            }
            if (context != null)
            {
                json["context"] = context.ToJObject();
            }
            if (timestamp != null)
            {
                json["timestamp"] = ToTimestamp(timestamp.Value);
            }
            return json;
        }

        /// <summary>"actor verb object" for logs, e.g. "3f2e... started https://.../exercises/12".</summary>
        public string GetReadableStatement()
        {
            string verbText = null;
            JObject display = verb?.display?.ToJObject();
            if (display != null)
            {
                verbText = display.Value<string>("en-US") ?? (display.First as JProperty)?.Value.Value<string>();
            }
            string objectText = target is Activity activity ? activity.id : (target as Agent)?.name;
            return string.Join(" ", actor?.name, verbText ?? verb?.id?.ToString(), objectText);
        }
    }
}

/// <summary>
/// TinCan's extensions map (IRI -> JSON). Declared in the global namespace: src names it plainly
/// next to `using Newtonsoft.Json.Linq;`, whose static Extensions class would make TinCan.Extensions
/// ambiguous; a global type is found before either using.
/// </summary>
public class Extensions : TinCan.JsonModel
{
    private readonly JObject map;

    public Extensions()
    {
        map = new JObject();
    }

    public Extensions(JObject json)
    {
        map = json == null ? new JObject() : (JObject)json.DeepClone();
    }

    public bool isEmpty() => !map.HasValues;

    public override JObject ToJObject()
    {
        return (JObject)map.DeepClone();
    }
}
