using System;
using System.Runtime.InteropServices;

namespace PELRILOR.ServerSideComponents.Connection
{
	/// <summary>
	/// Применяется к методам, если нужны права администратора для создания соединения с БД
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false),
	ComVisible(false)]
	internal sealed class AdministratorPrivilegesAttribute : Attribute
	{
		#region Закрытые поля - переменные

		/// <summary>
		/// The parameterless constructor leaves this true, so the bare attribute means
		/// administrator rights are needed.
		/// </summary>
		private bool _is_need = true;

		#endregion

		#region Конструкторы

		/// <summary>
		/// Конструктор по умолчанию
		/// </summary>
		public AdministratorPrivilegesAttribute()
		{}

		/// <summary>
		/// Passing false marks a method as not needing administrator rights.
		/// </summary>
		public AdministratorPrivilegesAttribute(bool isNeed)
		{
			_is_need = isNeed;
		}

		#endregion

		#region Открытые свойства - только для чтения

		/// <summary>
		/// Указывает, нужно ли использовать права администратора для создания соединения с БД
		/// </summary>
		public bool IsNeed
		{
			get
			{
				return _is_need;
			}
		}

		#endregion
	}
}
