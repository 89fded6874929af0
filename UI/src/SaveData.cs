/*
 * The saves' JSON: one builder factory for all saves, and the base of the records that are saved
 * as JSON objects (UserDrawing, DailyDrawingData's page infos). A record adds its fields to the
 * builder that buildJson starts and reads them back in fromJson.
 */
using javax.json;

public static class SaveData
{
	private static readonly JsonBuilderFactory jsonFactory = new JsonBuilderFactory();

	public static JsonBuilderFactory getJsonFactory()
	{
		return jsonFactory;
	}
}

public abstract class SaveDataBase
{
	public virtual JsonObjectBuilder buildJson()
	{
		return SaveData.getJsonFactory().createObjectBuilder();
	}

	public JsonObject toJson()
	{
		return buildJson().build();
	}

	public abstract void fromJson(JsonObject json);
}
