using SQLite;


namespace GARRITIX.Core.Models
{
	/// <summary>
	/// SQLite-net table row holding the saved app settings.
	/// </summary>
	public class CurrentSettings
	{
        //ID настроек
		[Column("_id")]
        [AutoIncrement]
        [PrimaryKey]
		public int ID {
			get;
			set;
		}
        //id текущего пользователя
        public long CurrentUserId
        {get;set;}
        //id цвета в палитре цветом активити(см PaletteRepository)
        public int CurrentColorSelection
        {
			get;
			set;
		}
        
	}
}
