/*
 * Tests the base entity's load, save, delete and property access against stubbed service
 * responses. A nested subclass sends every service call to a delegate that a test can swap between
 * steps. Each step can return success with a key, a failure code, or an exception. The assembly
 * attribute turns off parallel tests for the whole assembly, because ItemBrowserTests replaces the
 * static CMDWSXService.Instance and redirects the console.
 */
using System;
using System.Data;
using OBDAVIO.Data.Model;
using OBDAVIO.Data.WS.Helpers;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OBDAVIO.Tests
{
    public class EntityTests
    {
        /// <summary>
        /// Routes load, save and delete through Answer, so no service is needed.
        /// </summary>
        private class TestEntity : CMDBaseId
        {
            public Func<CMDWSXResponse> Answer;

            /// <summary>
            /// Exposes the protected load and hands it the current Answer.
            /// </summary>
            public bool Load() { return load(Answer); }
            protected override CMDWSXResponse saveEntity() { return Answer(); }
            protected override CMDWSXResponse deleteEntity() { return Answer(); }
        }

        /// <summary>
        /// Builds a success whose first table has one row with an "Id" column. The tests expect
        /// load and save to take the key from there.
        /// </summary>
        private static CMDWSXResponse ok(int id)
        {
            DataSet ds = new DataSet();
            ds.Tables.Add().Columns.Add("Id", typeof(int));
            ds.Tables[0].Rows.Add(id);
            return new CMDWSXResponse { Result = true, DataSet = ds };
        }

        /// <summary>
        /// The code decides the outcome: 99 counts as a warning and 100 as an error.
        /// </summary>
        private static CMDWSXResponse failed(int code)
        {
            return new CMDWSXResponse { Result = false, ErrorCode = code, ErrorDescription = "rifiutato" };
        }

        [Fact]
        public void LoadReadsTheKeyOrKeepsTheError()
        {
            TestEntity en = new TestEntity { Id = 3, Answer = () => ok(7) };
            Assert.True(en.Load());
            Assert.Equal(7, en.Id);
            Assert.True(en.Loaded);

            en.Answer = () => failed(100);
            Assert.False(en.Load());
            // A failed load resets Id to 0 and keeps the service's description as LastError.
            Assert.Equal(0, en.Id);
            Assert.Equal("rifiutato", en.LastError);

            // A success without any table still fails, with a non-empty error.
            en.Answer = () => new CMDWSXResponse { Result = true, DataSet = new DataSet() };
            Assert.False(en.Load());
            Assert.NotEmpty(en.LastError);
        }

        [Fact]
        public void SaveTakesTheNewKey()
        {
            TestEntity en = new TestEntity { Answer = () => ok(42) };
            string err;
            Assert.True(en.Save(out err));
            Assert.Equal(42, en.Id);
            Assert.Equal(string.Empty, err);
            // A save that succeeds takes the returned key and marks the entity Outdated.
            Assert.True(en.Outdated);
        }

        [Fact]
        public void FailedSaveIsAWarningBelowWarningCodeAndAnErrorAbove()
        {
            TestEntity en = new TestEntity { Id = 5, Answer = () => failed(99) };
            string err;
            // Code 99 is a warning: Save returns true, the message starts with "WARNING: ", and Id
            // stays 5.
            Assert.True(en.Save(out err));
            Assert.StartsWith("WARNING: ", err);
            Assert.Equal(err, en.LastError);
            Assert.Equal(5, en.Id);

            en.Answer = () => failed(100);
            // Code 100 is an error: Save returns false, and the message names the entity's Id.
            Assert.False(en.Save(out err));
            Assert.StartsWith("ERRORE: ", err);
            Assert.Contains("Id: 5", err);
        }

        [Fact]
        public void ExceptionInSaveEntityIsReported()
        {
            TestEntity en = new TestEntity { Answer = () => { throw new InvalidOperationException("rete assente"); } };
            // The exception is caught and reported through LastError instead of escaping.
            Assert.False(en.Save());
            Assert.StartsWith("EXCEPTION", en.LastError);
            Assert.Contains("rete assente", en.LastError);
        }

        [Fact]
        public void DeleteReportsFailureAndException()
        {
            TestEntity en = new TestEntity { Id = 9, Answer = () => ok(9) };
            // Delete succeeds when the stubbed response succeeds.
            Assert.True(en.Delete());

            en.Answer = () => failed(100);
            Assert.False(en.Delete());
            Assert.StartsWith("ERRORE: ", en.LastError);

            en.Answer = () => { throw new InvalidOperationException("rete assente"); };
            string err;
            // The out overload returns the same exception message that LastError holds.
            Assert.False(en.Delete(out err));
            Assert.StartsWith("EXCEPTION", err);
        }

        [Fact]
        public void PropertyValuesAreConverted()
        {
            TestEntity en = new TestEntity();
            en.SetPropertyValue("Id", "12");
            Assert.Equal(12, en.Id);
            // The string "12" is converted to the int Id and read back as a string. An unknown
            // property name throws ArgumentException.
            Assert.Equal("12", en.GetPropertyValue<string>("Id"));
            Assert.Throws<ArgumentException>(() => en.SetPropertyValue("Nessuna", 1));
        }
    }
}
