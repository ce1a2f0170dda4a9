namespace Parser.Item
{
    /// <summary>
    /// A string value or name. Given quote characters, one leading and one trailing quote are
    /// stripped and a doubled quote inside stands for one: 'it''s' gives it's, [a b] gives a b.
    /// </summary>
    public class StringItem : MatheOperator
    {
        private readonly string text;

        public StringItem(string text)
        {
            this.text = text;
        }

        public StringItem(string text, string quoteChars)
        {
            if (text.Length >= 2 && quoteChars.IndexOf(text[0]) >= 0 && quoteChars.IndexOf(text[text.Length - 1]) >= 0)
            {
                text = text.Substring(1, text.Length - 2);
                foreach (char quote in quoteChars)
                {
                    text = text.Replace(new string(quote, 2), quote.ToString());
                }
            }
            this.text = text;
        }

        public override string stringValue()
        {
            return text;
        }
    }
}
