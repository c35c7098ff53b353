/// <summary>
/// Deep-copies an object through a Json.NET serialize-and-deserialize round trip, keeping only
/// serialized state.
/// </summary>
public static class SystemExtension
{
    public static T Clone<T>(this T source)
    {
        var json = Newtonsoft.Json.JsonConvert.SerializeObject(source);

        return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
    }
}
