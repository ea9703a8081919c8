/* Stand-in for the QA reader's native library RTQAHighLevelAPI.dll: these machines have no QA
 * reader. */
