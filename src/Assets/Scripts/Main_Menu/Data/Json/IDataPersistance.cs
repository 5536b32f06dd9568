/// <summary>
/// Lets components read a profile's GameData and update or replace it through ref.
/// </summary>
public interface IDataPersistance
{
    void LoadData(GameData data);

    void SaveData(ref GameData data);
}
