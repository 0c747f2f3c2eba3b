// Stands in for DDBHelper's DynamoDB client: a small working table kept in a local JSON file (setting DYNAMODB_TABLE_FILE).
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace DDBHelper
{
    public enum DBOperation
    {
        GET,
        PUT
    }

    public class DynamoDBHTTP
    {
        private static DynamoDBHTTP instance;

        public static DynamoDBHTTP Instance()
        {
            return instance ?? (instance = new DynamoDBHTTP());
        }

        /// <summary>PUT stores the request's Item under its TableName and "userId"; GET answers {"Item": ...} for the Key, or {} when absent.</summary>
        public void SendWWWRequest(DBOperation operation, string body, Action<WWW> callback)
        {
            string file = Environment.GetEnvironmentVariable("DYNAMODB_TABLE_FILE");
            if (string.IsNullOrEmpty(file)) file = "DynamoDB.json";
            JObject request;
            try
            {
                request = JObject.Parse(body);
            }
            catch (JsonReaderException e)
            {
                callback(WWW.CreateFinished(file, 400, new JObject { ["message"] = e.Message }.ToString(Formatting.None)));
                return;
            }
            JObject tables = File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject();
            string tableName = (string)request["TableName"];
            JObject table = tables[tableName] as JObject ?? new JObject();
            string response = "{}";
            if (operation == DBOperation.PUT)
            {
                // Items are stored under their "userId" string attribute, whatever the table's key
                // is. DynamoDB instead keys each item by the primary key schema defined for its
                // table.
                table[(string)request["Item"]["userId"]["S"]] = request["Item"];
                tables[tableName] = table;
                File.WriteAllText(file, tables.ToString(Formatting.Indented));
            }
            else
            {
                JToken item = table[(string)request["Key"]["userId"]["S"]];
                if (item != null) response = new JObject { ["Item"] = item }.ToString(Formatting.None);
            }
            callback(WWW.CreateFinished(file, 200, response));
        }
    }
}
