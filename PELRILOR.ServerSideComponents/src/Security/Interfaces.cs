namespace PELRILOR.ServerSideComponents.Security
{
	using System;
	using System.Collections;

	#region описания интерфейсов для компонентов
	/// <summary>
	/// Интерфейс коллекции пользователей
	/// </summary>
	[System.Runtime.InteropServices.GuidAttribute("E6018E55-46E9-4589-B2AF-3018AABEA90C")]
	[System.Runtime.InteropServices.ComVisible(true),
	System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch),
	System.EnterpriseServices.Description("Представляет собой коллекцию пользователей, и реализуется компонентами приложения PELRILOR")]
	public interface IHBUserCollection : IEnumerable, IDisposable
	{
		/// <summary>
		/// Добавляет нового пользователя
		/// </summary>
		/// <param name="name">Имя нового пользователя</param>
		/// <param name="passw">Пароль нового пользователя</param>
		/// <returns>Созданный пользователь</returns>
		HBUser AddUser(string name, string passw);
		/// <summary>
		/// Удаляет пользователя с именем name
		/// </summary>
		/// <param name="name">Имя удаляемого пользователя</param>
		void RemoveUser(string name);
		/// <summary>
		/// Заменяет пароль текущего пользователя на newPassw. Пользователь должен обладать правом <b>changeAccount</b>
		/// </summary>
		/// <param name="name">Имя пользователя</param>
		/// <param name="newPassw">Новый пароль</param>
		void ChangePassw(string name, string newPassw);
		/// <summary>
		/// Заменяет старый пароль пользователя на новый. Для замены не нужно иметь право <b>changeAccount</b>
		/// </summary>
		/// <param name="name">Имя пользователя</param>
		/// <param name="oldPassw">Старый пароль</param>
		/// <param name="newPassw">Новый пароль</param>
		void ChangePassw(string name, string oldPassw, string newPassw);
		/// <summary>
		/// Возвращает пользователя по имени
		/// </summary>
        HBUser this[string name] {get;}
        /// <summary>
        /// Возвращает пользователей заданной группы
        /// </summary>
        /// <param name="name">Имя группы</param>
        IHBUserCollection UsersOfGroup(string name);
        /// <summary>
        /// Возвращает пользователей, работающих с указанным табличным пространством
        /// </summary>
        /// <param name="name">Имя табличного проcтранства</param>
        IHBUserCollection UsersOfTablespace(string name);
	}
	/// <summary>
	/// Интерфейс коллекции табличных пространств
	/// </summary>
	[System.Runtime.InteropServices.GuidAttribute("D99B8000-8EB0-4b08-9DC9-A78C4F610EDC")]
	[System.Runtime.InteropServices.ComVisible(true),
	System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch),
	System.EnterpriseServices.Description("Представляет собой коллекцию табличных пространств, и реализуется компонентами приложения PELRILOR")]
	public interface IHBTablespaceCollection : IEnumerable, IDisposable
	{
		/// <summary>
		/// Добавляет новое табличное пространство с именем name и содержимым из файла fileName
		/// </summary>
		/// <param name="name">Имя табличного проcтранства</param>
		/// <param name="fileName">Имя файла с содержимым проcтранства (что-то вроде CLOB)</param>
		/// <returns>Созданное табличное пространство</returns>
		HBTablespace AddTablespace(string name, string fileName);
		/// <summary>
		/// Удаляет табличное пространство с именем name
		/// </summary>
		/// <param name="name">Имя удаляемого табличного проcтранства</param>
		void RemoveTablespace(string name);
		/// <summary>
		/// Предоставляет пользователю user доступ к табличному проcтранству tablespace
		/// </summary>
		/// <param name="tablespace">Имя табличного проcтранства</param>
		/// <param name="user">Имя пользователя</param>
		void GrantTablespaceToUser(string tablespace, string user);
		/// <summary>
		/// Предоставляет группе доступ к табличному проcтранству tablespace
		/// </summary>
		/// <param name="tablespace">Имя табличного проcтранства</param>
		/// <param name="group">Имя группы</param>
		void GrantTablespaceToGroup(string tablespace, string group);
		/// <summary>
		/// Аннулирует доступ пользователя user к табличному проcтранству tablespace
		/// </summary>
		/// <param name="tablespace">Имя табличного проcтранства</param>
		/// <param name="user">Имя пользователя</param>
		void RevokeTablespaceFromUser(string tablespace, string user);
		/// <summary>
		/// Аннулирует доступ группы group к табличному проcтранству tablespace
		/// </summary>
		/// <param name="tablespace">Имя табличного проcтранства</param>
		/// <param name="group">Имя группы</param>
		void RevokeTablespaceFromGroup(string tablespace, string group);
		/// <summary>
		/// Возвращает табличное пространство по имени
		/// </summary>
        HBTablespace this[string name] {get;}
        /// <summary>
        /// Возвращает табличные пространства, доступные пользователю
        /// </summary>
        /// <param name="user">Имя пользователя</param>
        /// <returns>Коллекция доступных табличных пространств</returns>
        IHBTablespaceCollection TablespaceOfUser(string user);
        /// <summary>
        /// Возвращает табличное пространство, доступное группе
        /// </summary>
        /// <returns>Коллекция доступных табличных пространств</returns>
        IHBTablespaceCollection TablespaceOfGroup(string group);
		/// <summary>
		/// Проверяет доступность табличного пространства указанному пользователю
		/// </summary>
		/// <param name="tablespace">Найменование табличного пространства</param>
		/// <param name="user">Имя пользователя</param>
		/// <returns>True если табличное пространство доступно данному пользователю, иначе False </returns>
		bool IsAllowedForUser(string tablespace, string user);
		/// <summary>
		/// Проверяет доступность табличного пространства указанной группе
		/// </summary>
		/// <param name="tablespace">Найменование табличного пространства</param>
		/// <param name="group">Имя группы</param>
		/// <returns>True если табличное пространство доступно данной группе, иначе False </returns>
		bool IsAllowedForGroup(string tablespace, string group);
	}
	#endregion
}
