// Stand-in for JSONObject (Unity JSON helper): parses a JSON text and prints it back, compact or indented.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class JSONObject
{
    private readonly JToken token;

    /// <summary>Text that is not JSON is kept as a JSON string value.</summary>
    public JSONObject(string json)
    {
        try
        {
            token = string.IsNullOrWhiteSpace(json) ? JValue.CreateNull() : JToken.Parse(json);
        }
        catch (JsonReaderException)
        {
            token = new JValue(json);
        }
    }

    public string Print(bool pretty = false)
    {
        return token.ToString(pretty ? Formatting.Indented : Formatting.None);
    }

    public override string ToString()
    {
        return Print();
    }
}
