/*
 * Lists the ways a SQL command is run: non-query, data reader or scalar.
 */
namespace Metatogger.Data
{
	internal enum SqlCommandType
	{
        NonQuery,
        DataReader,
        Scalar
	}
}
