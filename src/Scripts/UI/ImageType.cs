/// <summary>
/// Two image encodings, PNG and JPG.
/// </summary>
public enum ImageType
{
    PNG,
    JPG
}
