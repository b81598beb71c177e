namespace SyncManager.Database
{
	/// <summary>
	/// Represents the definition of a database table column.
	/// </summary>
	internal class TableColumnDefinition
	{
		/// <summary>
		/// Gets or sets the name of the table.
		/// </summary>
		public string TableName { get; set; }

		/// <summary>
		/// Gets or sets the name of the column.
		/// </summary>
		public string ColumnName { get; set; }

		/// <summary>
		/// Gets or sets the definition of the column, including data type and constraints.
		/// </summary>
		public string ColumnDefinition { get; set; }
	}
}
