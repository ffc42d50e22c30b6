/*
 * Keeps a list of Person records whose Name and Sex setters raise PropertyChanged, so bound views
 * can refresh when either value changes. The list itself sends no add or remove notices.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace NewWriter
{
    public class PersonList
    {
        public List<Person> PerList { get; set; }
        public PersonList()
        {
            // Starts empty so callers can add at once without a null check.
            PerList = new List<Person>();
        }
        public class Person : INotifyPropertyChanged
        {
            string _name;
            string _sex;
            public event PropertyChangedEventHandler PropertyChanged;
            public string Name
            {

                get { return _name; }
                set
                {
                    _name = value;
                    NotifyPropertyChanged("Name");
                }
            }
            public string Sex
            {
                get
                {
                    return _sex;
                }
                set
                {
                    _sex = value;
                    NotifyPropertyChanged("Sex");
                }
            }
            public Person(string name, string sex)
            {
                // Going through the setters raises notifications, but no handler can be attached
                // yet, so none reach anyone.
                Name = name;
                Sex = sex;
            }


            private void NotifyPropertyChanged(string info)
            {
                // Skips raising when nobody subscribed. Assigning an unchanged value still
                // notifies.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(info));
                }
            }
        }
    }
}
