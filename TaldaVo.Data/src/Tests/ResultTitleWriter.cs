/*
 * Supplies the stored procedure name and its two parameters, the list-value results id and the
 * title, so that ObjectWriterBase can save one ResultTitle.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;

using TaldaVo.Data.Base;

namespace TaldaVo.Data.Tests
{
    public class ResultTitleWriter : ObjectWriterBase<ResultTitle>
    {
        public ResultTitleWriter(String connectionString)
            : base(connectionString)
        { }

        #region Protected Methods
        protected override string CommandText
        {
            get { return "usp_CreateResultTitle"; }
        }

        /// <summary>
        /// The parameters are named without any prefix and carry the item's values as they are;
        /// unlike the self-cal writer, no error-return parameter is added.
        /// </summary>
        protected override Collection<IDataParameter> GetParameters(IDbCommand command, ResultTitle item)
        {
            Collection<IDataParameter> list = new Collection<IDataParameter>();

            IDataParameter param = command.CreateParameter();
            param.ParameterName = "ListValueResultsId";
            param.Value = item.ListValueResultsId;
            list.Add(param);

            param = command.CreateParameter();
            param.ParameterName = "Title";
            param.Value = item.Title;
            list.Add(param);

            return list;
        }
        #endregion // Protected Methods
    }
}
