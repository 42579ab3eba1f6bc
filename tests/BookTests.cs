/*
 * Drives the course-choice screen's book panel through the host as a user would. It builds the
 * screen with an inactive panel holding a BookController and a button holding a BookBtnController,
 * then activates the screen and steps once. It then clicks the button, checks the two book entries
 * the controller made under Content, and clicks the first entry's button to check the selected
 * book, the selected course and the scene that was loaded.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BookTests
{
    // The book button opens the panel of two books, the selected one highlighted; a choice sets the book,
    // resets the course and reopens the course choice.
    [Fact]
    public void BookPanelShowsBooksAndChoosingOneOpensCourseChoice()
    {
        AppHost.NewScene();
        GlobalDataHandle.SelectedBook = 2;
        GlobalDataHandle.SelectedCourse = 3;
        GameObject screen = AppHost.Screen("CourseChoice");
        GameObject panel = AppHost.Child(screen, "BookPanel");
        panel.SetActive(false);
        BookController books = panel.AddComponent<BookController>();
        books.CloseBtn = AppHost.Child<Button>(panel, "Close").gameObject;
        books.Content = AppHost.Child<RectTransform>(panel, "Content").gameObject;
        Button open = AppHost.Child<Button>(screen, "BookBtn");
        open.gameObject.AddComponent<BookBtnController>().BookPanl = panel;
        screen.SetActive(true);
        Host.Step();

        Assert.True(Host.Click(open.gameObject));
        Host.Step();
        Transform content = books.Content.transform;
        Assert.Equal(2, content.childCount);
        Text first = content.GetChild(0).Find("Text").GetComponent<Text>();
        Text second = content.GetChild(1).Find("Text").GetComponent<Text>();
        Assert.Equal("第一册", first.text);
        Assert.Equal("第二册", second.text);
        // Book 2 was selected before the click, so its label stays white and the other book's
        // label has some other colour.
        Assert.Equal(Color.white, second.color);
        Assert.NotEqual(Color.white, first.color);

        Host.Click(content.GetChild(0).Find("Button").gameObject);
        Host.Step();
        Assert.Equal(1, GlobalDataHandle.SelectedBook);
        Assert.Equal(1, GlobalDataHandle.SelectedCourse);
        Assert.Equal("CourseChoiceScene", Host.Scene);
    }
}
