// Stand-in for the RethinkDb driver and a RethinkDB server: connections run queries in-process on
// files under rethinkdb_data/<cluster>/ in the working directory, with no network.
using System;
using System.IO;

namespace RethinkDb.Configuration
{
    public static class ConfigurationAssembler
    {
        /// <summary>
        /// The cluster's data is kept in a folder named for it.
        /// </summary>
        public static IConnectionFactory CreateConnectionFactory(string clusterName)
        {
            return new ConnectionFactory(Path.Combine("rethinkdb_data", clusterName));
        }
    }
}

namespace RethinkDb
{
    public interface IConnectionFactory
    {
        IConnection Get();
    }

    public interface IConnection : IDisposable
    {
        TResult Run<TResult>(IQuery<TResult> query);
    }

    class ConnectionFactory : IConnectionFactory
    {
        readonly string clusterFolder;

        public ConnectionFactory(string clusterFolder)
        {
            this.clusterFolder = clusterFolder;
        }

        /// <summary>
        /// Each call gives a new connection, all of them on the same files.
        /// </summary>
        public IConnection Get()
        {
            Directory.CreateDirectory(clusterFolder);
            return new Connection(clusterFolder);
        }
    }

    class Connection : IConnection
    {
        readonly string clusterFolder;

        public Connection(string clusterFolder)
        {
            this.clusterFolder = clusterFolder;
        }

        public TResult Run<TResult>(IQuery<TResult> query)
        {
            return query.Run(clusterFolder);
        }

        /// <summary>
        /// Each query opens and closes its own files, so a connection holds nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
