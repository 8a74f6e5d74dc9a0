/*
 * Holds one shared file process list, created with the type, and one database created on first
 * access.
 */
namespace MetatOGGer
{
	public static class Singleton 
	{
		public static FileProcessList FileProcessList
		{
			get {return list;}
		}

		public static Database DataAccess
		{
			get 
			{
				if (data == null)
				{
					data = new Database();
				}
	
				return data;
			}
		}

		private static FileProcessList list = new FileProcessList();
		private static Database data; 
	}
}
