/*
 * Splits script text into bracketed tag sections and registers each one as an EvoTag with the
 * given tag manager, labelled with the script name. Any text before the first tag is ignored.
 */
using Core.API;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Core.EvoScript
{
    public class Script
    {
        public string name;

        /// <param name="content">the script text</param>
        public Script(string name, string content, EvoTagManager tagManager)
        {
            this.name = name;
            CheckValidity(name, content, tagManager);
        }

        private void CheckValidity(string name, string content, EvoTagManager tagManager)
        {
            // The capturing group keeps the matched tags in the result, so odd indices hold tags
            // and the following index holds their body: "[A]\nx\n[B]y" splits into "", "[A]",
            // "\nx\n", "[B]", "y".
            string[] splitted = Regex.Split(content, @"(\[[a-zA-Z]+\])");

            for (int i = 1; i < splitted.Length; i+=2)
            {
                string determiner = splitted[i];

                List<string> content2 = new List<string>();

                if (determiner != null && determiner != string.Empty)
                {
                    if (i + 1 <= splitted.Length - 1)
                    {
                        StringReader reader2 = new StringReader(splitted[i + 1]);
                        // splits into each non-empty line
                        while (reader2.Peek() > 0)
                        {
                            // Only truly empty lines are dropped, so "\nx\n" yields just "x",
                            // while whitespace-only lines are kept.
                            string line = reader2.ReadLine();
                            if (line != string.Empty)
                                content2.Add(line);
                        }
                    }

                    // The determiner keeps its brackets, such as "[A]".
                    tagManager.AddTag(new EvoTag(determiner, content2, name));
                }
                else
                {
                    EvoLogger.EvoLog.LogError($"A tag is not properly defined in {name}");
                }
            }
        }
    }
}
