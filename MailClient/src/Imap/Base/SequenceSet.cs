using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace MailClient.Imap.Base
{
  /// <summary>
  /// Represents a structure of IMAP sequence set (RFC 3501)
  /// </summary>
  public class SequenceSet : IEnumerable<uint>
  {
    /// <summary>
    /// Creates an empty instance of sequence set.
    /// </summary>
    public SequenceSet()
    {
      imapSequence = null;
      sequences = new List<Sequence>();
    }

    /// <summary>
    /// Creates a new SequenceSet instance from the specified collection of ids.
    /// </summary>
    public SequenceSet(ICollection<string> ids)
    {
      BuildSequenceFromList(ids);
    }

    /// <summary>
    /// Creates a new SequenceSet instance from the specified collection of ids.
    /// </summary>
    public SequenceSet(ICollection<uint> ids)
    {
      BuildSequenceFromList(ids);
    }

    /// <summary>
    /// Creates a new SequenceSet instance from the specified IMAP sequence.
    /// </summary>
    public SequenceSet(string imapSequence)
    {
      this.imapSequence = imapSequence;
    }

    /// <summary>
    /// Merges two sequence sets to one.
    /// </summary>
    public SequenceSet(SequenceSet sequenceSet1, SequenceSet sequenceSet2)
    {
      imapSequence = null;
      sequences = new List<Sequence>();
      sequences.AddRange(sequenceSet1.Sequences);
      sequences.AddRange(sequenceSet2.Sequences);
    }


    /// <summary>
    /// Creates a new SequenceSet using the specified IMAP search result.
    /// </summary>
    public static SequenceSet CreateFromSearch(string search)
    {
      SequenceSet sequenceSet;

      if (!string.IsNullOrEmpty(search))
      {
        string[] tokens = search.Split(new char[] { ' ' });
        Array.Sort(tokens, delegate(string x, string y) { return Convert.ToUInt32(x, CultureInfo.InvariantCulture).CompareTo(
          Convert.ToUInt32(y, CultureInfo.InvariantCulture)); });

        sequenceSet = new SequenceSet(tokens);
      }
      else
      {
        sequenceSet = new SequenceSet();
      }

      sequenceSet.readOnly = true;

      return sequenceSet;
    }

    /// <summary>
    /// Creates a new sequence set instance using the specified IMAP extended SEARCH response.
    /// </summary>
    public static SequenceSet CreateFromESearch(string esearch)
    {
      return new SequenceSet(esearch) { readOnly = true };
    }


    /// <summary>
    /// Gets IMAP sequence.
    /// </summary>
    public string ImapSequence
    {
      get
      {
        if (imapSequence == null)
        {
          if (sequences.Count == 0)
          {
            imapSequence = string.Empty;
          }
          else
          {
            StringBuilder imap = new StringBuilder();

            foreach (Sequence seq in sequences)
            {
              // one uid
              if (seq.RangeStart == seq.RangeEnd)
              {
                imap.Append(seq.RangeStart.ToString(CultureInfo.InvariantCulture) + ",");
              }
              else
              {
                // sequence
                imap.AppendFormat(CultureInfo.InvariantCulture, "{0}:{1},", seq.RangeStart, seq.RangeEnd);
              }
            }

            // remove the last comma
            imapSequence = imap.ToString(0, imap.Length - 1);
          }
        }

        return imapSequence;
      }
    }

    /// <summary>
    /// Returns a collection of sequences.
    /// </summary>
    public ICollection<Sequence> Sequences
    {
      get
      {
        // build a sequence of uids from imap sequence 
        if (sequences == null)
        {
          BuildSequences();
        }

        if (readOnly)
        {
          return sequences.AsReadOnly();
        }

        imapSequence = null;

        return sequences;
      }
    }

    /// <summary>
    /// Gets whether the sequence set is empty and 
    /// thus there is no ImapSequence.
    /// </summary>
    public bool IsEmpty
    {
      get { return string.IsNullOrEmpty(imapSequence) && (sequences == null || sequences.Count == 0); }
    }


    /// <summary>
    /// Adds one id to current sequence.
    /// </summary>
    public void Add(uint id)
    {
      if (readOnly)
      {
        throw new InvalidOperationException();
      }
      
      if (sequences == null)
      {
        BuildSequences();
      }

      imapSequence = null;

      for (int index = 0; index < sequences.Count; index++)
      {
        Sequence sequence = sequences[index];

        // check whether it exists
        if (id >= sequence.RangeStart && id <= sequence.RangeEnd)
        {
          return; // it exists
        }
        // the id goes before sequence
        else if (id == sequence.RangeStart - 1)
        {
          sequence.RangeStart -= 1;

          // the id is between current and prev sequence?
          if (index > 0 && sequence.RangeStart == sequences[index - 1].RangeEnd + 1)
          {
            // merge them together 
            sequence.RangeStart = sequences[index - 1].RangeStart;
            sequences.Remove(sequences[index - 1]);
          }
          return;
        }
        // the id goes after sequence
        else if (id == sequence.RangeEnd + 1)
        {
          sequence.RangeEnd += 1;

          // the id is between current and next sequence?
          if (index < sequences.Count - 1 && sequence.RangeEnd == sequences[index + 1].RangeStart - 1)
          {
            sequence.RangeEnd = sequences[index + 1].RangeEnd;
            sequences.Remove(sequences[index + 1]);
          }          
          return;
        }
        // the sequence is between current and prev sequence
        else if (id < sequence.RangeStart)
        {
          if (index == 0 || id > sequences[index - 1].RangeEnd)
          {
            sequences.Insert(index, new Sequence(id, id));
            return;
          }
        }
      }

      // we're at the end and haven't found any place, so let's place it to the end
      sequences.Add(new Sequence(id, id));
    }

    /// <summary>
    /// Removes one id from the sequence set.
    /// </summary>
    public void Remove(uint id)
    {
      if (readOnly)
      {
        throw new InvalidOperationException();
      }

      if (sequences == null)
      {
        BuildSequences();
      }

      imapSequence = null;

      for (int i = 0; i < sequences.Count; i++)
      {
        Sequence sequence = sequences[i];

        if (id >= sequence.RangeStart && id <= sequence.RangeEnd)
        {
          // the only id of the sequence
          if (sequence.RangeStart == sequence.RangeEnd)
          {
            sequences.RemoveAt(i);
            return;
          }
          else if (id == sequence.RangeStart)
          {
            sequence.RangeStart += 1;
            return;
          }
          else if (id == sequence.RangeEnd)
          {
            sequence.RangeEnd -= 1;
            return;
          }
          // in the middle
          else
          {
            Sequence rest = new Sequence(id + 1, sequence.RangeEnd);            
            sequences.Insert(i + 1, rest);
            sequence.RangeEnd = (uint)(id - 1);
            return; 
          }
        }
      }
    }

    private void BuildSequenceFromList<T>(ICollection<T> idList)
    {
      Sequence currentSequence = null;
      sequences = new List<Sequence>(idList.Count);

      foreach (T id in idList)
      {
        uint u = Convert.ToUInt32(id, CultureInfo.InvariantCulture);
        // check, whether the id is located in the current sequence
        if (currentSequence != null) 
        {
          if (currentSequence.RangeEnd == u - 1)  // the id is the next one?
          {
            currentSequence.RangeEnd += 1;
            continue;
          }
          else
          {
            sequences.Add(currentSequence);
          }          
        }
        
        currentSequence = new Sequence(u, u);

      }

      if (currentSequence != null)
      {
        sequences.Add(currentSequence);
      }

    }

    private void BuildSequences()
    {
      // ":" and "," are reserved for parsing the sequence
      string[] tokens = imapSequence.Split(new char[] { ',' });
      
      sequences = new List<Sequence>(tokens.Length);

      foreach (string token in tokens)
      {
        int colon = token.IndexOf(':');
        
        // 7
        if (colon == -1)
        {
          uint uid = uint.Parse(token, CultureInfo.InvariantCulture);
          sequences.Add(new Sequence(uid, uid));
        }
        // 4:7
        else
        {
          // uids are only numbers (no *, which is a server reserved value)
          uint sequenceStart = uint.Parse(token.Substring(0, colon), CultureInfo.InvariantCulture);
          uint sequenceEnd = uint.Parse(token.Substring(colon + 1), CultureInfo.InvariantCulture);
          
          sequences.Add(new Sequence(sequenceStart, sequenceEnd));
        }
      }
    }

    #region IEnumerable<uint> Members

    /// <summary>
    /// Returns all 'ids' from sequence(s)
    /// </summary>
    /// <returns>enumerator of uids</returns>
    public IEnumerator<uint> GetEnumerator()
    {
      foreach (Sequence uidSequence in Sequences)
      {
        for (uint uid = uidSequence.RangeStart; uid <= uidSequence.RangeEnd; uid++)
        {
          yield return uid;
        }
      }
    }

    #endregion

    #region IEnumerable Members

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    #endregion

    private bool readOnly;
    private string imapSequence;
    private List<Sequence> sequences;
  }
}
